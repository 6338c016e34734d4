/*
 * Holds the page a form is being shown on: the page type, the ids of the product, category,
 * manufacturer or topic, the URL, and whether the page is a form's own page.
 */
namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomFormPageContext
{
    public CustomFormPageType PageType { get; set; }

    public int ProductId { get; set; }

    public int CategoryId { get; set; }

    public int ManufacturerId { get; set; }

    public int TopicId { get; set; }

    public string PageUrl { get; set; }

    public bool IsFormPage { get; set; }

    public int FormPageId { get; set; }
}
