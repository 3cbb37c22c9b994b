/*
 * Describes one menu entry: its category, title, icon, the activity type it opens, an optional
 * count and whether the current user may open it. Entries built without an activity type have no
 * title and act as separators.
 */
using System;
using System.Linq;

namespace Optimum.Library
{
    class MenuItem
    {
        public MenuItem(Type activityType, int? imageId) :
            this(null, activityType, imageId)
        {
        }

        /// <summary>
        /// Availability comes from a PermissionAttribute declared directly on the activity type;
        /// inherited ones are ignored. With no attribute the entry is available. With one, it takes
        /// VwData of the user object whose ObjectId matches, or false when Settings.UsrObjects
        /// holds no such object.
        /// </summary>
        public MenuItem(string category, Type activityType, int? imageId)
        {
            if (activityType == null)
                throw new ArgumentNullException("activityType");

            this.Category = category;

            this.Title = Tools.GetActivityTitle(activityType);
            this.ImageId = imageId;
            this.ActivityType = activityType;

            PermissionAttribute attribute = (PermissionAttribute)ActivityType.GetCustomAttributes(typeof(PermissionAttribute), false).FirstOrDefault();
            if (attribute != null)
            {
                UsrObject usrObject = Settings.UsrObjects.FirstOrDefault(x => x.ObjectId == attribute.ObjectId);
                if (usrObject != null)
                    this.Available = usrObject.VwData;
                else
                    this.Available = false;
            }
            else
                this.Available = true;
        }

        /// <summary>
        /// Separator form: Title and ActivityType stay null, and Available is set to true.
        /// </summary>
        public MenuItem()
        {
            this.Available = true;
        }

        public MenuItem(string category) :
            this()
        {
            this.Category = category;
        }

        public string Category { get; private set; }

        public string Title { get; private set; }

        public int? ImageId { get; private set; }

        public virtual string GetCount()
        {
            return null;
        }

        public virtual bool GetCountNotable()
        {
            return false;
        }

        public Type ActivityType { get; private set; }

        public bool Separator { get { return !this.Title.HasValue(); } }

        public bool Available { get; private set; }
    }
}
