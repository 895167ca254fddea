/*
 * Keeps the chosen language as a static culture that all methods share. SetLang turns a language
 * code into that culture and also sets the thread's UI culture. GetLabel and GetLang read the
 * stored culture. ApplyCulture reloads a form's Text, Location and Size values from the form's own
 * resources. Those lookups use the calling thread's CurrentUICulture, so call SetLang first on the
 * same thread.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace PetReader_SW
{
    class LangManager
    {
        static ResourceManager s_oResMan = new ResourceManager("PetReader_SW.frmMain", typeof(frmMain).Assembly);

        /// <summary>
        /// Starts from the thread's formatting culture (CurrentCulture), not its UI culture, until
        /// SetLang replaces it.
        /// </summary>
        static CultureInfo s_oCultureInfo = new CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());

        public static void SetLang(string langName)
        {

            string LangShort = string.Empty;
            // Matching ignores case, so "es" becomes "ES". Any other code, such as "de", falls
            // back to English. A null langName throws here.
            switch (langName.ToUpper())
            {
                case "ES": LangShort = "es"; break;
                case "PT": LangShort = "pt"; break;
                case "FR": LangShort = "fr"; break;
                default: LangShort = "en"; break;

            }

            s_oCultureInfo = new CultureInfo(LangShort);
            // Aligns the thread's UI culture with the stored culture so that ApplyCulture's
            // lookups pick the same language.
            Thread.CurrentThread.CurrentUICulture = s_oCultureInfo;

        }

        public static string GetLabel(string labelName)
        {
            try
            {
                // A missing key makes GetString return null. The catch turns lookup exceptions
                // into an empty string.
                return s_oResMan.GetString(labelName, s_oCultureInfo);
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetLabel(string resource, string labelName)
        {
            string str = string.Empty;
            // A new manager is built on each call, so "frmAbout" resolves to
            // "PetReader_SW.frmAbout". Failures return null here, unlike the empty string from the
            // other overload.
            ResourceManager resMan = new ResourceManager("PetReader_SW." + resource, System.Reflection.Assembly.GetExecutingAssembly());

            try
            {
                str = resMan.GetString(labelName, s_oCultureInfo);
            }
            catch
            {
                return null;
            }
            return str;
        }

        /// <summary>
        /// regresa el idioma seleccionado en formato string de 2 caracteres
        /// ej. "en" "es" "pt"
        /// </summary>
        /// <returns></returns>
        public static string GetLang()
        {
            return s_oCultureInfo.TwoLetterISOLanguageName;
        }

        public static void ApplyCulture(Form form)
        {
            System.ComponentModel.ComponentResourceManager cr = new System.ComponentModel.ComponentResourceManager(form.GetType());

            // Takes only the private instance fields declared on the form's own class, which is
            // where designer-generated control fields live.
            FieldInfo[] fields = form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            // Suspends layout on the form and on every control field so that the many property
            // sets below do not trigger a relayout each time.
            form.SuspendLayout();

            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].FieldType.IsSubclassOf(typeof(System.Windows.Forms.Control)))
                {
                    fields[i].FieldType.InvokeMember("SuspendLayout", BindingFlags.InvokeMethod, null, fields[i].GetValue(form), null);
                }
            }

            string s = cr.GetString("$this.Text");
            if (s != null) form.Text = s;

            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].FieldType.GetProperty("Text", typeof(string)) != null)
                {
                    // Keys follow the designer pattern "fieldName.Text". A null result leaves the
                    // current text unchanged.
                    s = cr.GetString(fields[i].Name + ".Text");
                    if (s != null)
                    {
                        fields[i].FieldType.InvokeMember("Text", BindingFlags.SetProperty, null, fields[i].GetValue(form), new object[] { s });
                    }
                }
                if (fields[i].FieldType.GetProperty("Location", typeof(System.Drawing.Point)) != null)
                {
                    // The nullable cast keeps a missing key as null instead of throwing.
                    Point? p = (Point?)cr.GetObject(fields[i].Name + ".Location");

                    if (p != null) fields[i].FieldType.InvokeMember("Location", BindingFlags.SetProperty, null, fields[i].GetValue(form), new object[] { p });
                }
                if (fields[i].FieldType.GetProperty("Size", typeof(System.Drawing.Size)) != null)
                {
                    Size? sz = (Size?)cr.GetObject(fields[i].Name + ".Size");
                    if (sz != null) fields[i].FieldType.InvokeMember("Size", BindingFlags.SetProperty, null, fields[i].GetValue(form), new object[] { sz });
                }
            }

            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].FieldType.IsSubclassOf(typeof(System.Windows.Forms.Control)))
                {
                    fields[i].FieldType.InvokeMember("ResumeLayout", BindingFlags.InvokeMethod, null, fields[i].GetValue(form), new object[] { true });
                }
            }

            // The form resumes without an immediate layout, then PerformLayout runs one full pass
            // over the restored sizes and locations.
            form.ResumeLayout(false);

            form.PerformLayout();
        }


    }
}
