// Stand-in for the host's display name attribute: the name is the locale resource of the key.
using System.ComponentModel;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.ModelBinding;

public sealed class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
{
    public override string DisplayName
    {
        get
        {
            var value = EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(resourceKey).GetAwaiter().GetResult();
            return string.IsNullOrEmpty(value) ? resourceKey : value;
        }
    }
}
