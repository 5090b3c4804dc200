/*
 * Static process-wide state holding the login data, which Clear resets together, and the UI
 * language. The language starts as "de-DE" and raises LanguageChanged with the new code only when
 * the value actually changes.
 */
using System;

namespace Pen_Paper_Main
{
    public static class SessionState
    {
        public static bool IsLoggedIn { get; set; }
        public static int UserId { get; set; }
        public static string Username { get; set; } = "";
        private static string _languageCode = "de-DE";
        public static string LanguageCode
        {
            get => _languageCode;
            set
            {
                if (_languageCode == value) return;
                _languageCode = value;
                LanguageChanged?.Invoke(value);
            }
        }
        public static event Action<string>? LanguageChanged;
        public static void Clear()
        {
            IsLoggedIn = false;
            UserId = 0;
            Username = "";
        }
    }
}
