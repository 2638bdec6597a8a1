namespace MelnoDex.Utils
{
    using System;
    using NExtensions.ViewModel;

    /// <summary>
    /// Holds a button's content and two image URIs, and raises a change notification only when a
    /// property receives a different value.
    /// </summary>
    public class ActionButton : NotifyingObject
    {
        public object Content
        {
            get { return _content; }
            set
            {
                // For object this is a reference comparison, so two separately boxed ints of 5
                // count as different and still raise a notification.
                if (_content != value)
                {
                    _content = value;
                    this.RaisePropertyChanged(n => n.Content);
                }
            }
        }

       public Uri Image
       {
           get { return _image; }
           set
           {
               // Uri overloads != to compare values, so setting an equal but distinct Uri instance
               // raises nothing.
               if (_image != value)
               {
                   _image = value;
                   this.RaisePropertyChanged(n => n.Image);
               }
           }
       }

        public Uri ImageRollOver
        {
            get { return _imageRollOver; }
            set
            {
                if (_imageRollOver != value)
                {
                    _imageRollOver = value;
                    this.RaisePropertyChanged(n => n.ImageRollOver);
                }
            }
        }



        #region Fields

        private object _content;
        private Uri _imageRollOver;
        private Uri _image;

        #endregion
    }
}
