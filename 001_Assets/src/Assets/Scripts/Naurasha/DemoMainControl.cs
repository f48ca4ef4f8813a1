/*
 * Demo variant of the school main menu. It hides the school-data and teacher-authorization buttons
 * at start and again after every completed authorization, and it treats the spam, authors and
 * teachers windows as blocking. The authorization handler is added in Awake and removed in
 * OnDestroy.
 */
using Authorization;

namespace Assets.Scripts.Naurasha
{
    public class DemoMainControl : SchoolMainControl
    {
        public static new DemoMainControl instance => MainControl.mainControl as DemoMainControl;

        protected override bool isBlockedByOtherWindow => SpamController.Instance.SpamWindowShowed || autorsBox.activeSelf || TeachersController.Instance.Showed;

        protected override void Awake()
        {
            AuthorizationController.Instance.AuthorizeCompleted += OnAuthorize;
        }

        protected override void Start()
        {
            base.Start();
            // Registers this object as the shared main control, which the static instance property
            // casts back to this type.
            MainControl.mainControl = this;
            OnAuthorize();
        }

        private void OnDestroy()
        {
            AuthorizationController.Instance.AuthorizeCompleted -= OnAuthorize;
        }

        private void OnAuthorize()
        {
            schoolDataBtn.gameObject.SetActive(false);
            teachersAuthBtn.gameObject.SetActive(false);
        }
    }
}
