/*
 * Reads the app's package version from AppxManifest.xml by loading it as XML and taking the named
 * attribute of the first Identity element. GetAppVersion delegates to GetAppAttribute. If the
 * element or the attribute cannot be found, the result is null.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace SoltaRel.Common
{
    class AppAttributeUtils
    {
        /// <summary>
        /// When true, a manifest with no Identity element raises FormatException instead of
        /// returning null. Because the field is readonly and set to false, lookups only return
        /// null.
        /// </summary>
        private static readonly bool ExceptionAtReadFailure = false;

        /// <summary>
        /// Extracts the package version from the appxmanifest.
        /// </summary>
        /// <returns>Version extracted from appxmanifest as a string.</returns>
        public static string GetAppVersion()
        {
            return GetAppAttribute("Version");
        }

        #region Helpers

        /// <summary>
        /// Extracts the specified Attribute value from the appxmanifest.
        /// </summary>
        /// <param name="attributeName">Name of the attribute to extract from the appxmanifest.</param>
        /// <returns>Attribute value.</returns>
        private static string GetAppAttribute(string attributeName)
        {
            var element = XDocument.Load("AppxManifest.xml");
            if (element != null)
            {
                using (var xmlReader = element.CreateReader(ReaderOptions.None))
                {
                    // ReadToDescendant stops on the first element named Identity. If there is
                    // none, the reader ends up past the content, so the IsStartElement check below
                    // fails.
                    xmlReader.ReadToDescendant("Identity");
                    if (!xmlReader.IsStartElement())
                    {
                        if (ExceptionAtReadFailure) throw new FormatException("AppxManifest.xml is missing.");
                        return null;
                    }
                    // GetAttribute returns null when the Identity element lacks this attribute, so
                    // callers can also get null from this path.
                    return xmlReader.GetAttribute(attributeName);
                }
            }
            return null;
        }

        #endregion
    }
}
