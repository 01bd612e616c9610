// 替身：宿主框架 NormeLor.Frame.Core.Common.Model 的 ResultBaseModel，只含插件调用的成员。
namespace NormeLor.Frame.Core.Common.Model
{
    /// <summary>
    /// A success flag plus an id and a code that starts empty.
    /// </summary>
    public class ResultBaseModel
    {
        public bool Success { get; set; }
        public int Id { get; set; }
        public string Code { get; set; } = string.Empty;
    }
}
