/*
 * Chooses gettext-style plural rules from a culture's language code. CreateRule switches on
 * CultureInfo.TwoLetterISOLanguageName and returns a PluralRule holding a count of plural forms
 * and a function that maps a count to a form index from 0 to that count minus one. Codes without a
 * case, and a null code, fall through to PluralRule.Default.
 */
using System.Globalization;

namespace NGettext.Plural
{
  public class DefaultPluralRuleGenerator : IPluralRuleGenerator
  {
    public DefaultPluralRuleGenerator ()
    {
    }

    /// <summary>
    /// Builds a new rule object on every call. The switch also lists three-letter codes, which
    /// match only when the property returns such a code.
    /// </summary>
    public virtual IPluralRule CreateRule ( CultureInfo cultureInfo )
    {
      var iso2 = cultureInfo.TwoLetterISOLanguageName;
      if ( iso2 != null )
      {
        switch ( iso2 )
        {
          // There is one form, so every count maps to index 0.
          case "az": case "bm": case "bo": case "dz": case "fa": case "id": case "ig": case "ii": case "hu": case "ja":
          case "jv": case "ka": case "kde": case "kea": case "km": case "kn": case "ko": case "lo": case "ms": case "my":
          case "sah": case "ses": case "sg": case "th": case "to": case "tr": case "vi": case "wo": case "yo": case "zh":
            return new PluralRule( 1, ( number ) => 0 );

          case "ar":
            // Six forms, chosen by exact value and then by the last two digits. For example, 2
            // gives 2, 105 gives 3 (105 % 100 = 5, within 3..10), 111 gives 4 (11), and 100 gives
            // 5 (0).
            return new PluralRule( 6, ( number ) => number == 0 ? 0 : number == 1 ? 1 : number == 2 ? 2 : number % 100 >= 3 && number % 100 <= 10 ? 3 : number % 100 >= 11 && number % 100 <= 99 ? 4 : 5 );

          case "asa": case "af": case "bem": case "bez": case "bg": case "bn": case "brx": case "ca": case "cgg": case "chr":
          case "da": case "de": case "dv": case "ee": case "el": case "en": case "eo": case "es": case "et": case "eu":
          case "fi": case "fo": case "fur": case "fy": case "gl": case "gsw": case "gu": case "ha": case "haw": case "he":
          case "is": case "it": case "jmc": case "kaj": case "kcg": case "kk": case "kl": case "ksb": case "ku": case "lb":
          case "lg": case "mas": case "ml": case "mn": case "mr": case "nah": case "nb": case "nd": case "ne": case "nl":
          case "nn": case "no": case "nr": case "ny": case "nyn": case "om": case "or": case "pa": case "pap": case "ps":
          case "pt": case "rof": case "rm": case "rwk": case "saq": case "seh": case "sn": case "so": case "sq": case "ss":
          case "ssy": case "st": case "sv": case "sw": case "syr": case "ta": case "te": case "teo": case "tig": case "tk":
          case "tn": case "ts": case "ur": case "wae": case "ve": case "vun": case "xh": case "xog": case "zu":
            return new PluralRule( 2, ( number ) => number == 1 ? 0 : 1 );

          case "ak": case "am": case "bh": case "fil": case "ff": case "fr": case "guw": case "hi": case "kab": case "ln":
          case "mg": case "nso": case "ti": case "wa":
            return new PluralRule( 2, ( number ) => ( number == 0 || number == 1 ) ? 0 : 1 );

          case "lv":
            // Zero has its own form. 21 gives 1 because it ends in 1 but not in 11, while 11 gives
            // 2.
            return new PluralRule( 3, ( number ) => number == 0 ? 0 : number % 10 == 1 && number % 100 != 11 ? 1 : 2 );

          case "iu": case "kw": case "naq": case "se": case "sma": case "smi": case "smj": case "smn": case "sms":
            return new PluralRule( 3, ( number ) => number == 1 ? 0 : number == 2 ? 1 : 2 );

          case "ga":
            return new PluralRule( 5, ( number ) => number == 1 ? 0 : number == 2 ? 1 : number >= 3 && number <= 6 ? 2 : number >= 7 && number <= 10 ? 3 : 4 );

          case "ro": case "mo":
            return new PluralRule( 3, ( number ) => number == 1 ? 0 : number == 0 || number % 100 > 0 && number % 100 < 20 ? 1 : 2 );

          case "lt":
            // For 11, the first test fails on % 100 and the second fails because % 10 is 1, so it
            // gets 2. 22 gives 1 and 10 gives 2.
            return new PluralRule( 3, ( number ) => number % 10 == 1 && number % 100 != 11 ? 0 : number % 10 >= 2 && ( number % 100 < 10 || number % 100 >= 20 ) ? 1 : 2 );

          case "be": case "bs": case "hr": case "ru": case "sh": case "sr": case "uk":
            // Example: 1 and 21 give 0, and 3 and 24 give 1. 12 gives 2 because 12 % 100 lies in
            // 10..19, and 5 also gives 2.
            return new PluralRule( 3, ( number ) => number % 10 == 1 && number % 100 != 11 ? 0 : number % 10 >= 2 && number % 10 <= 4 && ( number % 100 < 10 || number % 100 >= 20 ) ? 1 : 2 );

          case "cs": case "sk":
            return new PluralRule( 3, ( number ) => number == 1 ? 0 : number >= 2 && number <= 4 ? 1 : 2 );

          case "pl":
            // Only exactly 1 gets index 0, so 21 gives 2. 22 gives 1, but 12 gives 2 because % 100
            // falls in 12..14.
            return new PluralRule( 3, ( number ) => number == 1 ? 0 : ( number % 10 >= 2 && number % 10 <= 4 ) && ( number % 100 < 12 || number % 100 > 14 ) ? 1 : 2 );

          case "sl":
            // Only the last two digits count, so 101 gives 0 like 1, 103 gives 2, and 5 gives 3.
            return new PluralRule( 4, ( number ) => number % 100 == 1 ? 0 : number % 100 == 2 ? 1 : number % 100 == 3 || number % 100 == 4 ? 2 : 3 );

          case "mt":
            // 0, 2..10 and 102 give 1, 11..19 give 2, and 25 gives 3.
            return new PluralRule( 4, ( number ) => number == 1 ? 0 : number == 0 || number % 100 > 1 && number % 100 < 11 ? 1 : number % 100 > 10 && number % 100 < 20 ? 2 : 3 );

          case "mk":
            // Tests number != 11 on the whole count, so 21 and 111 give 0 and 11 gives 1.
            return new PluralRule( 2, ( number ) => number % 10 == 1 && number != 11 ? 0 : 1 );

          case "cy":
            // Only exact values get their own index: 0, 1, 2, 3 and 6. Everything else, such as 4
            // or 10, gives 5.
            return new PluralRule( 6, ( number ) => ( number == 0 ) ? 0 : ( number == 1 ) ? 1 : ( number == 2 ) ? 2 : ( number == 3 ) ? 3 : ( number == 6 ) ? 4 : 5 );

          case "lag": case "ksh":
            return new PluralRule( 3, ( number ) => ( number == 0 ) ? 0 : ( number == 1 ) ? 1 : 2 );

          case "shi":
            return new PluralRule( 3, ( number ) => ( number == 0 || number == 1 ) ? 0 : ( number >= 2 && number <= 10 ) ? 1 : 2 );

          case "tzm":
            return new PluralRule( 2, ( number ) => ( number == 0 || number == 1 || ( number >= 11 && number <= 99 ) ) ? 0 : 1 );

          case "gv":
            // 20 gives 0 through % 20, and 21 and 12 give 0 through the last digit. 13 gives 1.
            return new PluralRule( 2, ( number ) => ( number % 10 == 1 || number % 10 == 2 || number % 20 == 0 ) ? 0 : 1 );

          case "gd":
            // 11 and 12 share forms with 1 and 2, 3..10 and 13..19 give 2, and 20 gives 3.
            return new PluralRule( 4, ( number ) => ( number == 1 || number == 11 ) ? 0 : ( number == 2 || number == 12 ) ? 1 : ( number >= 3 && number <= 10 || number >= 13 && number <= 19 ) ? 2 : 3 );

          default:
            break;
        }
      }
      return PluralRule.Default;
    }
  }
}
