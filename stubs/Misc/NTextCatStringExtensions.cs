// Stand-in for NTextCat.Commons (the one helper the code calls from the NTextCat library): StringExtensions.IsNullOrEmpty.
namespace NTextCat.Commons
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
