/*
 * A class with an empty constructor, Start and Update that holds no state.
 */
namespace Game.SignIn
{
	internal class PressStartSignIn
	{
		public PressStartSignIn()
		{
		}

		public void Start()
		{
		}

		public void Update()
		{
		}
	}
}
