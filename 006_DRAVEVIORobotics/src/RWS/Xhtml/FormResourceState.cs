using DRAVEVIO.Robotics.RWS.Xhtml.Forms;

namespace DRAVEVIO.Robotics.RWS.Xhtml
{
    /// <summary>
    /// A state holding the forms of div.state.
    /// </summary>
    public class FormResourceState : State
    {
        private FormCollection formCollection;

        public void SetFormCollection(FormCollection forms)
        {
            formCollection = forms;
        }

        public FormCollection GetFormCollection()
        {
            return formCollection;
        }
    }
}
