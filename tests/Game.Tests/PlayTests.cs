using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Play's host-side commands, run as a player runs them: links, the app going to the background, and
/// paths to one of several objects of the same name.
/// </summary>
public class PlayTests : GameTest
{
	static string Run(params string[] commands)
	{
		var output = new StringWriter();
		Play.Run(commands, output);
		return output.ToString();
	}

	[Fact]
	public void LinkOpensTheGarageOnItsVehicleAndDropsOtherLinks()
	{
		Boot();
		Run("link", "other://vehicle/fb.vehicle.pickup", "link", "failybrakes://nothing/x");
		Assert.True(Logged("No handler for deep link failybrakes://nothing/x"));
		Assert.Equal(HUDManager.Screen.Start, HUDManager.instance.GetCurrentScreen());

		string shown = Run("link", "failybrakes://vehicle/fb.vehicle.pickup", "frames", "60", "show");
		Assert.Contains("Canvas/GaragePanel/VehicleGarage/Item/Text: \"Pickup\"", shown);
	}

	[Fact]
	public void PauseAndResumeShowPauseThenGameDuringARunOnly()
	{
		BootToHome();
		Run("pause", "resume");
		Assert.Equal(HUDManager.Screen.Home, HUDManager.instance.GetCurrentScreen());

		GameManager.TriggerGameStart();
		Run("pause", "frames", "10");
		Assert.Equal(HUDManager.Screen.Pause, HUDManager.instance.GetCurrentScreen());
		Assert.Equal(0f, Time.timeScale);
		Run("resume");
		Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
	}

	[Fact]
	public void PathsNameTheNthOfSeveralNamesakesAsShowPrintsThem()
	{
		BootToHome();
		EngineHost.Seconds(3f);
		const string pins = "Canvas/WorldMap/Area/Viewport/Content/LocationPins/";
		Run("click", "Canvas/WorldMap/LocationMenu/Dimmer", "frames", "60");
		Assert.Contains(pins + "Icon#5 [button]", Run("show"));

		Run("click", pins + "Icon#2", "frames", "60");
		Assert.Equal("Dusty Canyon", TextAt("Canvas/WorldMap/LocationMenu/Postcard/Name/Value"));
		Assert.Contains("not clickable", Run("click", pins + "Icon#6"));
	}
}
