/*
 * Class codes; MoveCommands is 501, the same leading digits as MoveCommandsFunctionName values
 * such as 5010001.
 */
namespace LevelProgramming
{
    public enum LevelProgrammingClassName
    {
        /// <summary>
        /// 基础移动类
        /// </summary>
        MoveCommands = 501
    }
}
