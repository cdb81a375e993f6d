/*
 * Both members are strings, so numeric ids are sent as text.
 */
namespace CncModels.Dto.Common
{
    /// <summary>下拉选项</summary>
    public class SimpleOption
    {
        public string Value { get; set; }
        public string Label { get; set; }
    }
}
