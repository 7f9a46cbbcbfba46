/*
 * Stores localized strings as an asset: a master key list plus one table per language, each with
 * its own fonts. Lookups go through the language chosen by SetLanguage, which also saves the
 * choice, refreshes active TranslateText components and raises OnLanguageChanged. Until
 * SetLanguage runs there is no current language, and lookups and font queries throw. Import merges
 * a comma-separated file into the keys and tables, and Export writes them back in the same
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using FileHelpers;
using quarefen.core;
using quarefen.tools.editortools;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services.save;
using StringExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.loca {
  [CreateAssetMenu( menuName = "Data/TranslationFile" )]
  public class I18nTranslation : ScriptableObject {
    public List<string> keys = new List<string>();
    public List<Language> Languages = new List<Language>();
    public I18nTranslationCounter translationCounter;

    Language currentLanguage;
    public event Action OnLanguageChanged;

    [System.Serializable]
    public class Language {
      public string name;
      public Font classicFont;
      public Font titleFont;
      public Settings.Language code;
      public List<Translation> translations = new List<Translation>();

      /// <summary>
      /// Reading goes through GetTranslation with its cleanup and fallback. Writing updates the
      /// first entry with this key or appends a new one.
      /// </summary>
      public string this[string key] {
        get => GetTranslation( key );
        set {
          Translation translation = translations.Find( t => t.key == key );

          if ( translation == null ) {
            translation = new Translation { key = key };
            translations.Add( translation );
          }
          translation.translation = value;
        }
      }

      /// <summary>
      /// Rebuilds by position, not by key: entry i takes key i and the text of old entry i. With
      /// keys [A, B, C] and old entries [A:"x", B:"y"], the result is A:"x", B:"y", C:"MISSING
      /// TRANSLATION". The key list must therefore keep the same order as the existing entries.
      /// </summary>
      public void UpdateKeys( List<string> keys ) {
        List<Translation> newTranslations = new List<Translation>();
        for ( int i = 0; i < keys.Count; i++ ) {
          if ( i < translations.Count ) {
            newTranslations.Add( new Translation {
              key = keys[i],
              translation = translations[i].translation
            } );
          } else {
            newTranslations.Add( new Translation {
              key = keys[i]
            } );
          }
        }
        translations = newTranslations;
      }

      public string GetTranslation( string key ) {
        if ( translations != null ) {
          var translation = translations.Find( t => t.key == key );
          if ( translation != null && translation.translation != null ) {
            // '|' becomes a space, then one pass collapses triple spaces and one collapses double
            // spaces. For example, "a | b" turns into "a   b" and then "a b".
            var cleaned = translation.translation;
            cleaned = cleaned.Replace( '|' , ' ' );
            cleaned = cleaned.Replace( "   " , " " );
            return cleaned.Replace( "  " , " " );
          }
        }
        // Also reached when the entry exists but its text is null. Entries created without text
        // hold "MISSING TRANSLATION" instead, and that text is returned.
        Kilogger.Warn( $"NO TRANSLATION FOR KEY '{key}' in language '{name}" );

        return "TRANSLATION ERROR";
      }
    }

    [System.Serializable]
    public class Translation {
      [NotEditable]
      public string key;
      [Multiline]
      public string translation = "MISSING TRANSLATION";
    }

    public string this[string key] {
      get {
        return GetTranslation( key );
      }
    }

    public void Awake() {
      if ( Application.isPlaying ) {
        SetLanguage( Settings.Language.eng );
      }
    }

    public void SetLanguage( Settings.Language language ) {
      // Matches on a table whose name equals the enum name or whose code equals it. With no match,
      // currentLanguage becomes null and later lookups throw.
      currentLanguage = Languages.Find( l => l.name == language.ToString() || l.code == language );
      // currentLanguage is already switched at this point. A failure inside this block keeps the
      // new language active but skips the steps that remain, such as the refresh and the event.
      try {
        SaveService saveService = Services.GetService<SaveService>();
        saveService.Global.content.settings.language = language;

        // FindObjectsOfType returns only active objects. Inactive TranslateText components pick up
        // the language through Setup in their OnEnable.
        foreach ( var textComponent in UnityEngine.Object.FindObjectsOfType<TranslateText>() ) {
          textComponent.Setup();
        }
        if ( OnLanguageChanged != null ) {
          OnLanguageChanged();
        }
      } catch {
        Kilogger.Debug( "I18n Awake error" );
      }

    }

    public Font GetCurrentFont( FontType fontType ) {
      switch ( fontType ) {
        case FontType.classic:
          return currentLanguage.classicFont;
        case FontType.title:
          return currentLanguage.titleFont;
        default:
          return currentLanguage.classicFont;
      }
    }

    public string GetTranslation( string key , params string[] vars ) {
      // Only keys missing from the key list are recorded, so the counter collects requested keys
      // that the list lacks.
      if (translationCounter != null && !keys.Contains(key)){
        translationCounter.Use( key );
      }
      string translation;
      if ( vars.Length > 0 ) {
        translation = currentLanguage.GetTranslation( key );
        // "#n" is replaced by vars[n], counting from zero: "Score #0 of #1" with ["5", "10"] gives
        // "Score 5 of 10". An n past the end of vars throws. With no vars, the markers stay in the
        // text.
        Regex rx = new Regex( @"#(\d+)" );
        return rx.Replace( translation , m => {
          return vars[int.Parse( m.Groups[1].Value )];
        } );
      } else {
        return currentLanguage.GetTranslation( key );
      }
    }

    public void Dbg() {
      foreach ( var lang in Languages ) {
        foreach ( var trans in lang.translations ) {
          Kilogger.Debug( trans.translation );
        }
      }
    }

    public void UpdateKeys() {
      foreach ( var language in Languages ) {
        language.UpdateKeys( keys );
      }
    }

    string Reverse( string s ) {
      // Each '#' is moved one place left, past the character before it: "1# x" becomes "#1 x", so
      // a one-digit marker again comes before its digit.
      string ret = s.ReverseGraphemeClusters();
      char[] charArray = ret.ToCharArray();
      for ( int i = 0; i < charArray.Length; i++ ) {
        char c = charArray[i];
        if ( c == '#' ) {
          charArray[i] = charArray[i - 1];
          charArray[i - 1] = '#';
        }
      }

      return new string( charArray );

    }

    /// <summary>
    /// One CSV row per key. FileHelpers maps columns to these fields in declaration order, and
    /// [FieldQuoted] lets values be wrapped in quotes.
    /// </summary>
    [DelimitedRecord( "," )]
    public class TranslationImport {
      public string id;
      [FieldQuoted]
      public int charLimit;
      [FieldQuoted]
      public string context;
      [FieldQuoted]
      public string translation_eng;
      /// <summary>
      /// Read from and written to the file but never mapped to a table, because Settings.Language
      /// has no matching code. Export leaves it null.
      /// </summary>
      [FieldQuoted]
      public string translation_ara;
      [FieldQuoted]
      public string translation_fre;
      [FieldQuoted]
      public string translation_ger;
      [FieldQuoted]
      public string translation_ind;
      [FieldQuoted]
      public string translation_ita;
      [FieldQuoted]
      public string translation_jpn;
      [FieldQuoted]
      public string translation_kor;
      [FieldQuoted]
      public string translation_por_BR;
      [FieldQuoted]
      public string translation_rus;
      [FieldQuoted]
      public string translation_spa;
      [FieldQuoted]
      public string translation_tha;
      [FieldQuoted]
      public string translation_tur;
      [FieldQuoted]
      public string translation_zho_CN;
      [FieldQuoted]
      public string translation_zho_TW;
    }

    public void Import( string filePath ) {
      FileHelperEngine<TranslationImport> engine = new FileHelperEngine<TranslationImport>( Encoding.UTF8 );

      TranslationImport[] lines = engine.ReadFile( filePath );

      Dictionary<Settings.Language , Language> newTranslations = new Dictionary<Settings.Language , Language>();

      // Existing tables are reused per code, so Import updates them in place. A code with no table
      // gets a new empty one named after the enum value.
      foreach ( Settings.Language code in Enum.GetValues( typeof( Settings.Language ) ) ) {
        newTranslations[code] = Languages.Find( l => l.code == code );
        if ( newTranslations[code] == null ) {
          newTranslations[code] = new Language { name = code.ToString() , code = code };
        }
      }



      // Each row adds its id to keys once and sets that key in all fourteen tables through the
      // find-or-append indexer. Keys absent from the file keep their old text.
      foreach ( TranslationImport element in lines ) {
        if ( !this.keys.Contains( element.id ) ) {
          this.keys.Add( element.id );
        }
        newTranslations[Settings.Language.eng][element.id] = element.translation_eng;
        newTranslations[Settings.Language.fre][element.id] = element.translation_fre;
        newTranslations[Settings.Language.ger][element.id] = element.translation_ger;
        newTranslations[Settings.Language.ind][element.id] = element.translation_ind;
        newTranslations[Settings.Language.ita][element.id] = element.translation_ita;
        newTranslations[Settings.Language.jpn][element.id] = element.translation_jpn;
        newTranslations[Settings.Language.kor][element.id] = element.translation_kor;
        newTranslations[Settings.Language.por_BR][element.id] = element.translation_por_BR;
        newTranslations[Settings.Language.rus][element.id] = element.translation_rus;
        newTranslations[Settings.Language.spa][element.id] = element.translation_spa;
        newTranslations[Settings.Language.tha][element.id] = element.translation_tha;
        newTranslations[Settings.Language.tur][element.id] = element.translation_tur;
        newTranslations[Settings.Language.zho_CN][element.id] = element.translation_zho_CN;
        newTranslations[Settings.Language.zho_TW][element.id] = element.translation_zho_TW;

      }
      // Only tables whose code is in Settings.Language survive, and a second table sharing a code
      // is dropped.
      Languages = new List<Language>( newTranslations.Values );
    }

    public void Export( string filePath ) {
      FileHelperEngine<TranslationImport> engine = new FileHelperEngine<TranslationImport>( Encoding.UTF8 );

      List<TranslationImport> lines = new List<TranslationImport>();
      Dictionary<Settings.Language , Language> newTranslations = new Dictionary<Settings.Language , Language>();

      foreach ( Settings.Language code in Enum.GetValues( typeof( Settings.Language ) ) ) {
        // Looked up as in Import, but this dictionary is local, so Export never changes Languages.
        newTranslations[code] = Languages.Find( l => l.code == code );
        if ( newTranslations[code] == null ) {
          newTranslations[code] = new Language { name = code.ToString() , code = code };
        }
      }

      foreach ( var key in keys ) {
        // Values come through the read indexer, so exported text has '|' replaced and spaces
        // collapsed, and a missing entry is written as "TRANSLATION ERROR". charLimit and context
        // are always exported as 0 and empty.
        lines.Add( new TranslationImport {
          id = key,
          charLimit = 0,
          context = string.Empty,
          translation_eng = newTranslations[Settings.Language.eng][key],
          translation_fre = newTranslations[Settings.Language.fre][key],
          translation_ger = newTranslations[Settings.Language.ger][key],
          translation_ind = newTranslations[Settings.Language.ind][key],
          translation_ita = newTranslations[Settings.Language.ita][key],
          translation_jpn = newTranslations[Settings.Language.jpn][key],
          translation_kor = newTranslations[Settings.Language.kor][key],
          translation_por_BR = newTranslations[Settings.Language.por_BR][key],
          translation_rus = newTranslations[Settings.Language.rus][key],
          translation_spa = newTranslations[Settings.Language.spa][key],
          translation_tha = newTranslations[Settings.Language.tha][key],
          translation_tur = newTranslations[Settings.Language.tur][key],
          translation_zho_CN = newTranslations[Settings.Language.zho_CN][key],
          translation_zho_TW = newTranslations[Settings.Language.zho_TW][key]
        } );
      }
      engine.WriteFile( filePath , lines );
    }
  }
}
