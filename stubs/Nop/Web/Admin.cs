// Stand-in for the host's admin system warnings and the Mapster-based entity/model mapping.
using Mapster;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Common
{
    /// <summary>
    /// The host's enum has more levels, such as pass and fail. This stub has only Warning.
    /// </summary>
    public enum SystemWarningLevel { Warning }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = [];
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToModel<TModel>(this BaseEntity entity) where TModel : BaseNopEntityModel => entity.Adapt<TModel>();

        public static TEntity ToEntity<TEntity, TModel>(this TModel model, TEntity entity) where TEntity : BaseEntity where TModel : BaseNopEntityModel =>
            model.Adapt(entity);

        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : ISettingsModel => settings.Adapt<TModel>();

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings) where TSettings : ISettings where TModel : ISettingsModel =>
            model.Adapt(settings);
    }
}
