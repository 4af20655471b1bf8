using System.Linq;

namespace CommonHelper
{
    public static class SingleClass
    {
        public static class CharDeal
        {
            /// <summary>
            /// 只保留数字、小数点和负号
            /// </summary>
            public static string OnlyNumber(string value)
            {
                // Every '.' and '-' is kept wherever it sits, so "a-1.2.3" gives "-1.2.3", which
                // need not parse as a number.
                return new string(value.Where(c => (c >= '0' && c <= '9') || c == '.' || c == '-').ToArray());
            }
        }
    }
}
