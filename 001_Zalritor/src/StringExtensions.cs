/*
 * Extension methods that clean up nicknames. CleanNickname removes symbols and quotes, then passes
 * the text to Clean, which filters profanity. VisibleNickname collapses runs of spaces and
 * brackets names that have too few letters or digits. Each regex runs on the result of the one
 * before it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

public static class StringExtensions
{
    public static string badWords = "(rape|porn|slut|whore|bitch|asshole|ass hole|fag|niger|nigr|niga|nigg|fck|fuc|phuc|fuk|dick|cunt)";
	private static string alphaNumerics = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
	
	public static string CleanNickname(this string txt)
	{
		txt = Regex.Replace(txt, @"(~|,|""|'|\n|<|>)", "");
		return txt.Clean();
	}
	
    public static string Clean(this string txt, string replaceWith = "")
    {
        txt = Regex.Replace(txt, @"(~|\n|<|>)", "");
        string ret = txt.AlphaNum();
		ret = Regex.Replace(ret, @"(.)(?<=\1\1)", ""); //remove repeated char. ie: huhhh -> huh.
		ret = Regex.Replace(ret, @""".", "");
		// The text gets shorter only if at least one listed word matched, ignoring case.
		int cleanedLength = Regex.Replace(ret, badWords, "", RegexOptions.IgnoreCase).Length;

        if (cleanedLength != ret.Length)
        {
            return Regex.Replace(ret, badWords, " " + replaceWith + " ", RegexOptions.IgnoreCase);
        }
        // With no match, the returned text has had only ~, newlines, < and > removed, so the
        // alphanumeric filtering applies only when a match was found.
        return txt;
    }
	
	public static string VisibleNickname(this string txt)
	{
        //remove multiple spaces
        txt = removeDuplicates(txt.ToCharArray(), ' ');
        //if name length is below 3 characters with spaces then add some discretionary brackets
        if(txt.CountAlphaNumeric() >= 3) return txt;
        // For example, "ab" becomes ">[[ ab ]]<".
        return ">[[ " + txt + " ]]<";
    }

    public static int CountAlphaNumeric(this string txt)
    {
        int count = 0;
        foreach (var t in txt)
        {
            if (alphaNumerics.Contains(t))
                count++;
        }
        return count;
    }

    //char array manual implementation of ie: u  h -> u h
    static string removeDuplicates(char[] chars, char letter)
    {
        int n = chars.Length;
        if (n < 2)
            return new string(chars);

        // j indexes the last kept character, and a character is dropped only when both it and that
        // character equal letter, so "a   b" gives "a b".
        int j = 0;
        for (int i = 1; i < n; i++)
        {
            if (chars[j] != letter|| chars[j] != chars[i])
            {
                j++;
                chars[j] = chars[i];
            }
        }
        char[] res = new char[j + 1];
        Array.Copy(chars, 0, res, 0, j + 1);
        return new string(res);
    }
    public static string AlphaNum(this string txt)
    {
        return Regex.Replace(txt, "[^a-zA-Z0-9 ]", "");
    }
}
