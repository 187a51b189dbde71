// Stand-in for the IntelliProtector protection module (a licence check), which cannot be had here.
// It always refuses: Init() returns false, so the program stops at "Cannot load protector module".
namespace NetStubs
{
    public static class IntelliProtector
    {
        public static bool Init()
        {
            return false;
        }
    }
}
