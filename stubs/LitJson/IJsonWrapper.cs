// Stand-in for LitJson's IJsonWrapper, named by the vendored WrapperFactory delegate (no member of it is called).
namespace LitJson
{
    public interface IJsonWrapper { }
}
