using FluentValidation;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Factories;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Validators;
using MelveVo.Plugin.Misc.CustomForms.Factories;
using MelveVo.Plugin.Misc.CustomForms.Logger;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.CustomForms.Infrastructure;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class NopStartup : INopStartup
{
    /// <summary>
    /// Add and configure any of the middleware
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<TestDataPlugin>();

        //Register log services
        services.AddScoped(_ => new ZENDATRALogger(true));

        //Register services
        services.AddScoped<ICustomFormService, CustomFormService>();
        services.AddScoped<ICustomFormProcessingService, CustomFormProcessingService>();
        services.AddScoped<ICustomFormPlacementService, CustomFormPlacementService>();
        services.AddScoped<ICustomFormFieldParser, CustomFormFieldParser>();
        services.AddScoped<ICustomFormFieldFormatter, CustomFormFieldFormatter>();
        services.AddScoped<ICustomFormSubmissionService, CustomFormSubmissionService>();
        services.AddScoped<ICustomFormPublicModelFactory, CustomFormPublicModelFactory>();

        // Register services
        services.AddScoped<ICustomFormAdminModelFactory, CustomFormAdminModelFactory>();
        services.AddScoped<ICustomFormSubmissionAdminModelFactory, CustomFormSubmissionAdminModelFactory>();

        // Register validators
        services.AddTransient<IValidator<CustomFormModel>, CustomFormValidator>();
        services.AddTransient<IValidator<CustomFormFieldModel>, CustomFormFieldValidator>();
        services.AddTransient<IValidator<CustomFormFieldValueModel>, CustomFormFieldValueValidator>();
        services.AddTransient<IValidator<CustomFormPlacementModel>, CustomFormPlacementValidator>();

    }

    /// <summary>
    /// Configure the using of added middleware
    /// </summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    public void Configure(IApplicationBuilder application)
    {
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 11;
}
