/*
 * Builds HTML pages by filling resource templates through String.Format, so literal braces in a
 * template must be doubled.
 */
using System;
using POS.Core.Properties;
using lanrilin.Extensions;
using lanrilin.Controls;

namespace lanrilin.EventHandlers
{
    public static class ChromiumRegisterResourceHandler
    {
        public static string GetAdvertPageHtml(string div)
        {
            try
            {
                // A FormatException is logged and yields an empty page instead of propagating.
                return String.Format(Resources.Advert, div);
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
                return "";
            }
        }

        internal static string GetErrorPageHtml(string title, string message = "")
        {
            var baseImage = Resources.LogoImage.ToBase64();
            // Here formatting errors reach the caller.
            return String.Format(Resources.ErrorPage, baseImage, title, message);
        }
    }
}
