// Stand-in for the maker's token sign-in service Ixvera.Ctlrsvc.RotiTokenValidator, which cannot be had here.
// It accepts a token only when it equals the environment variable FILEEXCHANGER_AUTH_TOKEN, and refuses
// every token when that variable is unset or empty.
using System;

namespace Ixvera.Ctlrsvc.RotiTokenValidator
{
    public interface IRotiTokenValidator
    {
        bool IsValid(string token, string clientIpAddress, string guestAddress);
    }

    public static class RotiTokenInitializer
    {
        public static IRotiTokenValidator Instance { get; } = new EnvironmentTokenValidator();
    }

    internal class EnvironmentTokenValidator : IRotiTokenValidator
    {
        public bool IsValid(string token, string clientIpAddress, string guestAddress)
        {
            string expected = Environment.GetEnvironmentVariable("FILEEXCHANGER_AUTH_TOKEN");
            return !string.IsNullOrEmpty(expected) && token == expected;
        }
    }
}
