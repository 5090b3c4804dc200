/*
 * Checks that SessionState raises LanguageChanged only on a real change of LanguageCode, and that
 * Clear drops the login but keeps the language. Since this state is static, each test sets
 * LanguageCode back to "de-DE".
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Pen_Paper_Main.Tests;

public class SessionStateTests
{
    [Fact]
    public void LanguageChangedIsRaisedOnceWithTheNewCodeOnlyWhenTheCodeChanges()
    {
        SessionState.LanguageCode = "de-DE";
        var seen = new List<string>();
        Action<string> handler = seen.Add;
        SessionState.LanguageChanged += handler;
        try
        {
            SessionState.LanguageCode = "en-US";
            // Setting the same code again must not raise the event, so seen keeps one entry.
            SessionState.LanguageCode = "en-US";

            Assert.Equal(new[] { "en-US" }, seen);
        }
        finally
        {
            SessionState.LanguageChanged -= handler;
            SessionState.LanguageCode = "de-DE";
        }
    }

    [Fact]
    public void ClearResetsTheLoginAndKeepsTheLanguage()
    {
        SessionState.LanguageCode = "en-US";
        SessionState.IsLoggedIn = true;
        SessionState.UserId = 7;
        SessionState.Username = "anna";

        SessionState.Clear();

        Assert.False(SessionState.IsLoggedIn);
        Assert.Equal(0, SessionState.UserId);
        Assert.Equal("", SessionState.Username);
        Assert.Equal("en-US", SessionState.LanguageCode);
        SessionState.LanguageCode = "de-DE";
    }
}
