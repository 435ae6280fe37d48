/*
 * Holds a user's id, name, picture path and icon; SetIcon turns a texture into a full-size sprite
 * with a centered pivot and raises IconLoadedHandler.
 */
using System;
using UnityEngine;

namespace Facebook
{
    public class FBUser
    {
        public string Id = string.Empty;
        public string Name = string.Empty;
        public Texture2D Icon;
        public Sprite IconSprite;

        private string _PicturePath = string.Empty;

        public event Action IconLoadedHandler;

        public string PicturePath
        {
            get
            {
                return _PicturePath;
            }
            set
            {
                _PicturePath = value;
            }
        }

        public void SetIcon(Texture2D icon)
        {
            Icon = icon;
            // The icon must be non-null, since its width and height are read here.
            IconSprite = Sprite.Create(Icon, new Rect(0, 0, Icon.width, Icon.height), new Vector2(0.5f, 0.5f));

            if (IconLoadedHandler != null)
                IconLoadedHandler();
        }
    }
}
