// Stand-in for System.Windows.Forms.SystemInformation.PowerStatus, which Mono's Windows Forms
// does not implement on X11. It reads the battery from Linux's power-supply folder
// (/sys/class/power_supply, or the folder named by SPINCYCLE_POWER_SUPPLY) and reports it the way
// Windows does. Left out of the build on Windows, where the real call works.
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace SpinCycle
{
	public static class SystemInformation
	{
		public static PowerStatus PowerStatus
		{
			get
			{
				return new PowerStatus();
			}
		}

		public static Rectangle VirtualScreen
		{
			get
			{
				return System.Windows.Forms.SystemInformation.VirtualScreen;
			}
		}
	}

	public class PowerStatus
	{
		public BatteryChargeStatus BatteryChargeStatus
		{
			get
			{
				string battery = Battery();
				if (battery == null)
				{
					return BatteryChargeStatus.NoSystemBattery;
				}
				float percent = Percent(battery);
				BatteryChargeStatus status = 0;
				if (percent > 0.66f)
				{
					status = BatteryChargeStatus.High;
				}
				else if (percent < 0.05f)
				{
					status = BatteryChargeStatus.Critical;
				}
				else if (percent < 0.33f)
				{
					status = BatteryChargeStatus.Low;
				}
				if (Read(battery, "status") == "Charging")
				{
					status |= BatteryChargeStatus.Charging;
				}
				return status;
			}
		}

		public float BatteryLifePercent
		{
			get
			{
				return Percent(Battery());
			}
		}

		// the charge of the given battery folder from 0 to 1; 1 when there is none or it can't be read
		private static float Percent(string battery)
		{
			int capacity;
			return battery != null && int.TryParse(Read(battery, "capacity"), out capacity) ? capacity / 100f : 1f;
		}

		// the folder of the first power supply whose type is Battery, or null
		private static string Battery()
		{
			string folder = Environment.GetEnvironmentVariable("SPINCYCLE_POWER_SUPPLY") ?? "/sys/class/power_supply";
			if (Directory.Exists(folder))
			{
				foreach (string entry in Directory.GetDirectories(folder))
				{
					if (Read(entry, "type") == "Battery")
					{
						return entry;
					}
				}
			}
			return null;
		}

		private static string Read(string battery, string name)
		{
			string path = Path.Combine(battery, name);
			return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
		}
	}
}
