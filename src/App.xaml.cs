namespace DDP343xLEDConsole
{
	using System.Windows;
	
	public partial class App : Application
	{
	}
}
