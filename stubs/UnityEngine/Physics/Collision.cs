// Stand-in for Unity's Collision (UnityEngine): what OnCollisionEnter receives.
namespace UnityEngine
{
	public class Collision
	{
		private readonly ContactPoint[] mContacts;

		internal Collision(ContactPoint[] contacts)
		{
			mContacts = contacts;
		}

		public ContactPoint[] contacts
		{
			get { return mContacts; }
		}
	}
}
