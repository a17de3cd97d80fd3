/*
 * Nine XHTML form field kinds, from Text to Checkbox.
 */
namespace DRAVEVIO.Robotics.RWS.Xhtml.Forms
{
    public enum FormFieldType
    {
        Text,
        Select,
        Button,
        Submit,
        Password,
        File,
        Hidden,
        Radio,
        Checkbox
    }
}
