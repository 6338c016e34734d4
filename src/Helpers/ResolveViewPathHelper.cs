/*
 * Resolves where a view or stylesheet for the current working theme is loaded from. Each method
 * adds the expected extension to the file name if needed, reads the working theme name, and asks
 * the static cache for a path keyed by theme and file. Only on a cache miss does it probe
 * candidate locations in priority order. While a cached entry lives, adding or removing a file
 * does not change the answer.
 */
using MelveVo.Plugin.Misc.CustomForms.Infrastructure;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Themes;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomForms.Helpers
{
    public class ResolveViewPathHelper
    {
        public static async Task<string> GetThemesPathAsync(string file)
        {
            // The extension check ignores case, so "Form" and "Form" with the extension already
            // present end up as the same name and share one cache entry.
            if (!file.EndsWith(CustomFormsDefaults.ViewsFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                file += CustomFormsDefaults.ViewsFileExtension;
            }

            var themeContext = EngineContext.Current.Resolve<IThemeContext>();
            string currentThemeName = await themeContext.GetWorkingThemeNameAsync();

            var staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(CustomFormsDefaults.ThemesPathCacheKey, currentThemeName, file);

            // Candidates are tried in this order: the site theme folder, the site Views folder,
            // the theme folder inside the plugin, then the plugin Views folder. For theme "X" and
            // file "Form", the first candidate is "Themes/X/Views/Form" plus the extension. The
            // last candidate is returned without checking that it exists.
            return await staticCacheManager.GetAsync(cacheKey, () =>
            {
                var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
                var overrideFilePath = "Themes/" + currentThemeName + "/Views/" + file;
                if (!fileProvider.FileExists(fileProvider.MapPath(overrideFilePath)))
                {
                    overrideFilePath = "Views/" + file;
                    if (!fileProvider.FileExists(fileProvider.MapPath(overrideFilePath)))
                    {
                        overrideFilePath = PluginInfo.Folder + "Views/Themes/" + currentThemeName + "/" + file;
                        if (!fileProvider.FileExists(fileProvider.MapPath(overrideFilePath)))
                        {
                            overrideFilePath = PluginInfo.Folder + "Views/" + file;
                        }
                    }
                }

                return overrideFilePath;
            });
        }

        public static async Task<string> GetThemesCSSPathAsync(string file)
        {
            if (!file.EndsWith(CustomFormsDefaults.StyleFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                file += CustomFormsDefaults.StyleFileExtension;
            }

            var themeContext = EngineContext.Current.Resolve<IThemeContext>();
            string currentThemeName = await themeContext.GetWorkingThemeNameAsync();

            var staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
            // The "CSS/" prefix keeps a stylesheet key apart from a view key built from the same
            // template, theme and name.
            var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(CustomFormsDefaults.ThemesPathCacheKey, currentThemeName, "CSS/" + file);

            return await staticCacheManager.GetAsync(cacheKey, () =>
            {
                var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
                // There are only two candidates here. If the theme's CSS folder inside the plugin
                // lacks the file, the path directly under the plugin folder is returned unchecked.
                var overrideFilePath = PluginInfo.Folder + "Views/Themes/" + currentThemeName + "/CSS/" + file;
                if (!fileProvider.FileExists(fileProvider.MapPath(overrideFilePath)))
                {
                    overrideFilePath = PluginInfo.Folder + file;
                }

                return overrideFilePath;
            });
        }
    }
}
