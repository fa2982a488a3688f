// 默认实现的命名空间(BuilderOptions 在全局命名空间)
namespace NetMsgg.Common.DefaultImplementations
{
}
