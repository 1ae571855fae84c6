using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartsAtTheMainMenuAndQuits()
		{
			using (Session s = new Session())
			{
				Assert.StartsWith("scene MainMenu", s.Run("show"));
				s.Run("quit");
				Assert.True(s.Game.bQuit);
			}
		}
	}
}
