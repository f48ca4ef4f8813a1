/*
 * After the data is sent, clears the success action and calls SetData on every data field.
 */
namespace Assets.Scripts.UI.Controllers
{
    public class SchoolDataControllerCL : SchoolDataController
    {
        protected override void OnDataSent()
        {
            SetSuccessSendAction(null);
            dataFields.ForEach(data => { data.SetData(); });
        }
    }
}
