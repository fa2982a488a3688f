/*
 * Button kinds; None is 0, so an unset field reads as None.
 */
namespace LevelProgramming
{
    public enum ButtonType
    {
        None = 0,
        Confirm = 1,
        Cancel = 2,
        Understood = 3
    }
}
