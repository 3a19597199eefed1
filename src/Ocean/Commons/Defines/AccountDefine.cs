/*
 * Sets account text limits: names of 1 to 16 characters and comments of up to 100.
 */
namespace Ocean.Commons.Defines
{
    public static class AccountDefine
    {
        public const int NameMinLength = 1;
        public const int NameMaxLength = 16;
        public const int CommentMaxLength = 100;
    }
}
