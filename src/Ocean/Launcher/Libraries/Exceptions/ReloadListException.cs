/*
 * Exception type with no members of its own, told apart only by its type.
 */
using System;

namespace Ocean.Launcher.Libraries.Exceptions
{
    public class ReloadListException : Exception
    {
    }
}
