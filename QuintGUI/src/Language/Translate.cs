/*
 * Supplies translated UI text to WPF bindings. Translate is a value converter that ignores the
 * bound value and uses the converter parameter as a resource key. It looks that key up in the
 * language held in the static CurrentLanguage. Each lookup builds a LangRes for that language,
 * which picks the en, de or nl resource manager.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace QuintGUI.Language
{
    public class LangRes
    {
        private string language;
        public LangRes(string language)
        {
            this.language = language;
        }

        public string Language
        {
            get { return this.language; }
        }

        /// <summary>
        /// Any other language code falls back to the en resources. A null key makes GetString
        /// throw, and like any other exception here it becomes the fixed text "Element not found".
        /// </summary>
        public string GetValue(string uid)
        {
            try
            {
                switch (language)
                {
                    case "en":
                        return QuintGUI.en.ResourceManager.GetString(uid); ;
                    case "de":
                        return QuintGUI.de.ResourceManager.GetString(uid);
                    case "nl":
                        return QuintGUI.nl.ResourceManager.GetString(uid);
                    default:
                        return QuintGUI.en.ResourceManager.GetString(uid);
                }
            }
            catch (Exception ex)
            {
                return "Element not found";
            }
        }
    }

    class ConvertNotifycator
    {
        private string notify = "1";

        public string Property
        {
            get { return notify; }
        }
    }

    [ValueConversion(typeof(string), typeof(string))]
    class Translate :  System.Windows.Data.IValueConverter
    {
        public Translate()
        {
        }

        /// <summary>
        /// This value is static, so changing it through CurrentLanguage switches the language for
        /// every Translate instance at once.
        /// </summary>
        private static string curr_language = "en";
        public static string CurrentLanguage
        {
            get
            {
                return curr_language;
            }
            set
            {
                curr_language = value;
            }
        }

        /// <summary>
        /// A fresh LangRes is built on each call, so the language in effect at the moment of the
        /// lookup is the one used.
        /// </summary>
        public string GetValue(string uid)
        {
            LangRes r = new LangRes(curr_language);

            return r.GetValue(uid);
        }


        /// <summary>
        /// The value and culture arguments are ignored. The parameter is cast to string, so a
        /// non-string parameter throws here instead of being translated.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return GetValue((string)parameter);
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
