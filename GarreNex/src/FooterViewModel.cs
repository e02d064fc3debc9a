/*
 * Exposes the parent window to the footer view, reading Switcher.pageSwitcher once at
 * construction, so a later change to that field is not seen here.
 */
namespace GarreNex
{
    public class FooterViewModel
    {
        #region Members

        /// <summary>
        /// The parent window
        /// </summary>
        private ParentWindow _parentWindow;

        public ParentWindow Parentwindow
        {
            get
            {
                return _parentWindow;
            }
        }
        #endregion
        #region Constructor

        public FooterViewModel()
        {
            _parentWindow = Switcher.pageSwitcher;
         
        }

        #endregion

    }
}
