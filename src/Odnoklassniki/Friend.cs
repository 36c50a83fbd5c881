using UnityEngine;

namespace Odnoklassniki
{
	/// <summary>
	/// One OK.ru friend for the invite list: id, name, photo address, and the photo shown
	/// until the real one is loaded.
	/// </summary>
	public class Friend
	{
		public string uid;
		public string name;
		public string photoUrl;
		public Sprite photo;

		public Friend(string uid, string name, string photoUrl, Sprite defaultPhoto)
		{
			this.uid = uid;
			this.name = name;
			this.photoUrl = photoUrl;
			this.photo = defaultPhoto;
		}
	}
}
