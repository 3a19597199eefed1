/*
 * Lists the languages that request models carry: Japanese or English.
 */
namespace Ocean.Commons.Defines
{
    public enum LanguageDefine
    {
        ja,
        en
    }
}
