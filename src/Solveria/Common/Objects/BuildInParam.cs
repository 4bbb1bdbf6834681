/*
 * Plain data record: two integer codes and a string value.
 */
namespace Solveria.Common.Objects
{
    public class BuildInParam
    {
        public int Definition { get; set; }
        public int Unit { get; set; }
        public string Value { get; set; }
    }

}
