/*
 * Loads gettext .mo catalogs from Unity's streaming assets and translates keys for the current
 * language. LoadLanguage downloads a catalog in a coroutine and stores it under its language name.
 * SetLanguage accepts only a name already in the catalog dictionary, so a caller must load first
 * and set the language from the load callback. The generic subclass offers the same calls for an
 * enum, using each member's name as the language string and file name.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

using NGettext;

using quarefen.core;

namespace quarefen.localization
{
    public class LocalizationServiceBase : Service
    {
        private const string MO_EXT = ".mo";

        public event Action OnLanguageChanged;
        protected Dictionary<string, ICatalog> catalogs = new Dictionary<string, ICatalog>();

        public string currentLanguage { get; private set; }
        public bool IsLanguageSet { get { return !string.IsNullOrEmpty(currentLanguage); } }

        public LocalizationServiceBase()
        {

        }

        protected override void DoInit()
        {
            
        }

        public string this[string key]
        {
            get{
                return Gettext(key);
            }
        }

        /// <summary>
        /// Looks up the catalog on each call, so the result follows the latest SetLanguage, and
        /// passes the values to the catalog's GetString. Before any language is set the lookup
        /// yields null, and the error text ends with an empty language.
        /// </summary>
        public string Gettext(string key, params object[] values)
        {
            ICatalog catalog = GetCatalog(currentLanguage);
            
            if (catalog != null)
            {
                return catalog.GetString(key, values); 
            }
            return "ERROR : CATALOG NOT LOADED FOR LANGUAGE " + currentLanguage;
        }

        protected void LoadLanguage(string language, Action callback)
        {
            // An already loaded language runs the callback at once, within this call, and the
            // catalog is not reloaded.
            if (GetCatalog(language) != null)
            {
                Kilogger.Warn("LOCALIZATION SERVICE :: LANGUAGE " + language + " IS ALREADY LOADED");
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            // StartCoroutine is called on agent, so the callback runs later, after the download,
            // not within this call.
            agent.StartCoroutine(LoadCatalogCoroutine(language, callback));
        }

        IEnumerator LoadCatalogCoroutine(string language, Action callback)
        {
            // Load via www
            WWW www = new WWW(Path.Combine(Application.streamingAssetsPath, language + MO_EXT));
            yield return www;

            // A failed download stores no catalog, but the callback below still runs. Callers tell
            // success from failure by whether the language can now be set.
            if (!string.IsNullOrEmpty(www.error))
            {
                Kilogger.Error("LOCALIZATION SERVICE :: LANGUAGE " + language + " COULD NOT BE LOADED : " + www.error);
            }
            else
            {
                MemoryStream stream = new MemoryStream(www.bytes);
                catalogs[language] = new Catalog(stream);
            }
            www.Dispose();

            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// The null check matters because Dictionary.ContainsKey throws on a null key, and
        /// currentLanguage stays null until the first successful SetLanguage.
        /// </summary>
        ICatalog GetCatalog(string language)
        {
            if (language != null && catalogs.ContainsKey(language))
            {
                return catalogs[language];
            }
            return null;
        }

        protected void SetLanguage(string language)
        {
            // Setting the current language again neither checks the dictionary nor raises
            // OnLanguageChanged.
            if (Equals(language, currentLanguage))
            {
                return;
            }

            if (!catalogs.ContainsKey(language))
            {
                Kilogger.Error("LOCALIZATION SERVICE :: LANGUAGE " + language + " IS NOT LOADED AND CANNOT BE SET");
                return;
            }
            
            currentLanguage = language;
            
            if(OnLanguageChanged != null)
            {
                OnLanguageChanged();
            }
        }
    }

    public class LocalizationServiceGeneric<LanguageEnum> : LocalizationServiceBase
        where LanguageEnum : struct, IConvertible
    {
        public LocalizationServiceGeneric()
        {

        }

        protected override void DoInit()
        {
            
        }

        public LanguageEnum CurrentLanguage{
            get{
                // Parses the stored name back to the enum. Enum.Parse throws while no language is
                // set, since currentLanguage is then null.
                return (LanguageEnum)Enum.Parse(typeof(LanguageEnum), currentLanguage);
            }
            set{
                SetLanguage(value);
            }
        }

        public void LoadLanguage(LanguageEnum language, Action callback)
        {
            // The member's name becomes the file name: a member en loads en.mo, so members must
            // match the .mo file names exactly.
            base.LoadLanguage(language.ToString(), callback);
        }

        public void SetLanguage(LanguageEnum language)
        {
            base.SetLanguage(language.ToString());
        }
    }
}
