using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GarreNex.Data.Model;

namespace GarreNex.Utilities
{
    /// <summary>
    /// Search and photos over the Graph users that the kiosk holds.
    /// </summary>
    public static class FunctionHelper
    {
        private static bool contains(string value, string key)
        {
            return value != null && value.ToLower().Contains(key);
        }

        /// <summary>
        /// The users whose name, given name, surname, e-mail or account contains the text, ignoring
        /// case; null when there are no users to search.
        /// </summary>
        public static ObservableCollection<GraphUser> searchFromDefaultGraphContacts(string searchKey, IEnumerable<GraphUser> defaultGraphContacts)
        {
            if (defaultGraphContacts == null)
            {
                return null;
            }
            string key = searchKey.ToLower();
            return new ObservableCollection<GraphUser>(defaultGraphContacts.Where(u =>
                contains(u.displayName, key) || contains(u.givenName, key) || contains(u.surname, key)
                || contains(u.mail, key) || contains(u.userPrincipalName, key)));
        }

        /// <summary>
        /// Fetches the photo of each found user once, and keeps it on the same user of the full list.
        /// </summary>
        public static async Task fetchPhotoFromSearching(IEnumerable<GraphUser> searchResults, IEnumerable<GraphUser> defaultGraphContacts)
        {
            foreach (GraphUser user in searchResults.Where(u => !u.IsFetchedPhoto).ToList())
            {
                Image photo = null;
                try
                {
                    byte[] bytes = await GraphAPIHelper.getUserPhoto(user.id, Switcher.pageSwitcher.Settings);
                    if (bytes != null)
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = new MemoryStream(bytes);
                        bitmap.EndInit();
                        photo = new Image { Source = bitmap };
                    }
                }
                catch (Exception e)
                {
                    LoggingManager.log.Error("Could not fetch the photo of " + user.displayName + " : " + e.Message);
                }
                foreach (GraphUser same in defaultGraphContacts.Where(u => u.id == user.id).Concat(new[] { user }).Distinct())
                {
                    same.Photo = photo;
                    same.IsFetchedPhoto = true;
                }
            }
        }
    }
}
