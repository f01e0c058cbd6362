/*
 * Turns card titles into plain forms. GetStrippedTitle maps typographic punctuation to ASCII,
 * removes the trademark sign and subscript two, then strips accents. GetRulesClassNameFromTitle
 * decomposes the title and keeps only ASCII letters and digits. Both use Unicode normalization to
 * split an accented letter into its base letter plus a combining mark.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

public static class CardTitleUtils {

	public static string GetRulesClassNameFromTitle(string title){
		// Decomposing first turns é into e plus a mark, so the regex drops only the mark; "Déjà
		// Vu" becomes "DejaVu", with the space removed as well.
		string normtitle = Decompose(title);
		var rgx = new Regex("[^a-zA-Z0-9]");
		return rgx.Replace(normtitle, "");
	}

	public static string GetStrippedTitle(string title){
		// remove non standard punctuations
		title = ReplaceNonstandardPunctuation(title);
		//nbn: the world is yours™ -> nbn: the world is yours
		// remove more nonstandard things (trademark etc)
		if(title.IndexOf('™') > -1)
			title = title.Replace("™", "");

		// Subscript two is deleted, not turned into an ordinary digit.
		if(title.IndexOf('₂') > -1)
			title = title.Replace("₂", "");

        // remove diacritics and other accents
		title = RemoveDiacritics(title);

		// Case and spacing are left unchanged.
		return title;
	}

    /// <summary>
    /// Each check maps one typographic dash, quote, prime or ellipsis to its ASCII counterpart. The
    /// IndexOf guard skips Replace when that character is absent.
    /// </summary>
    public static string ReplaceNonstandardPunctuation(string title)
    {
        if (title.IndexOf('–') > -1)
            title = title.Replace('–', '-');

        if (title.IndexOf('—') > -1)
            title = title.Replace('—', '-');

        if (title.IndexOf('―') > -1)
            title = title.Replace('―', '-');

        if (title.IndexOf('‗') > -1)
            title = title.Replace('‗', '_');

        if (title.IndexOf('‘') > -1)
            title = title.Replace('‘', '\'');

        if (title.IndexOf('’') > -1)
            title = title.Replace('’', '\'');

        if (title.IndexOf('‚') > -1)
            title = title.Replace('‚', ',');

        if (title.IndexOf('‛') > -1)
            title = title.Replace('‛', '\'');

        if (title.IndexOf('“') > -1)
            title = title.Replace('“', '"');

        if (title.IndexOf('”') > -1)
            title = title.Replace('”', '"');

        if (title.IndexOf('„') > -1)
            title = title.Replace('„', '"');

        // The ellipsis is the one character that becomes several, so the string overload of
        // Replace is needed here.
        if (title.IndexOf('…') > -1)
            title = title.Replace("…", "...");

        if (title.IndexOf('′') > -1)
            title = title.Replace('′', '\'');

        if (title.IndexOf('″') > -1)
            title = title.Replace('″', '"');

        if (title.IndexOf('ʼ') > -1)
            title = title.Replace('ʼ', '\'');

		return title;
    }

    public static string RemoveDiacritics(string text) 
    {
        // FormD splits each precomposed letter into a base character plus NonSpacingMark
        // characters. The loop keeps everything except those marks, and FormC recombines what is
        // left. For example, "PÄD" becomes P, A, mark, D, and then "PAD".
        var normalizedString = text.Normalize(NormalizationForm.FormD);
        var stringBuilder = new StringBuilder(normalizedString.Length);

        for (int i = 0; i < normalizedString.Length; i++)
        {
            char c = normalizedString[i];
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                stringBuilder.Append(c);
        }

        return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
    }
    // decompose title to separate diacritics from base characters
    static string Decompose(string title)
    {
        return title.Normalize(NormalizationForm.FormD);
    }
}
