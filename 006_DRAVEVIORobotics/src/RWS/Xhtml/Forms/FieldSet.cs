/*
 * Named group of form fields; Form stores sets by this Name.
 */
namespace DRAVEVIO.Robotics.RWS.Xhtml.Forms
{
    public class FieldSet : FormFieldCollection
    {
        public string Name { set; get; }

        public FieldSet(string name)
        {
            this.Name = name;
        }
    }
}
