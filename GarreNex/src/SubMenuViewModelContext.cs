/*
 * Holds one lazily created instance of each sub-menu view model behind static getters. Each getter
 * builds its object on first access and returns that same object afterwards, so every view taking
 * its DataContext from here shares state, such as the SelectionButtons instances on each page
 * sharing BtnHeight.
 */
namespace GarreNex
{
  public static  class SubMenuViewModelContext
    {

        #region Statics

        private static FooterViewModel _footer;
        public static FooterViewModel FooterVM
        {
            get
            {
                if (_footer == null)
                { _footer = new FooterViewModel(); }

                return _footer;
            }
        }

        private static SelectionButtonViewModel _selButton;
        public static SelectionButtonViewModel SelectionButtonVM
        {
            get
            {
                if (_selButton == null)
                { _selButton = new SelectionButtonViewModel(); }

                return _selButton;
            }
        }
        private static VideoFrameViewModel _vidFrame;
        public static VideoFrameViewModel VideoFrameVM
        {
            get
            {
                if (_vidFrame == null)
                { _vidFrame = new VideoFrameViewModel(); }

                return _vidFrame;
            }
        }
        #endregion
    }
}
