#region Using Directives

using Torratra.DataTypes;

#endregion Using Directives

namespace Torratra.Instruments.Controller
{
	/// <summary>
	/// Класс получения данных о напряжении и температуре с устройтсва
	/// </summary>
	public class DeviceVoltages
	{
		/// <summary>
		/// Температура окружающей среды
		/// </summary>
		public float AmbientTemperature { get; set; }

		/// <summary>
		/// Температура лазера
		/// </summary>
		public float LaserTemperature { get; set; }

		/// <summary>
		/// Температура камерыы
		/// </summary>
		public float ImagerTemperature { get; set; }

		/// <summary>
		/// Питание aнлoгового части ПЗИ (1.8 В)
		/// </summary>
		public float V1_5 { get; set; }

		/// <summary>
		/// Напряжение питания аналоговой части ПЗИ (3.6В)
		/// </summary>
		public float V3_3 { get; set; }

		/// <summary>
		/// Напряжение питания цифровой части ПЗИ (5.8В)
		/// </summary>
		public float V5_8 { get; set; }

		/// <summary>
		/// Напряжение подсветки (8В)
		/// </summary>
		public float V6 { get; set; }

		/// <summary>
		/// Напряжение подсветки (8В)
		/// </summary>
		public float V12 { get; set; }

		/// <summary>
		/// Напряжение ионистора откр. затвора(26В)
		/// </summary>
		public float V26 { get; set; }

		/// <summary>
		/// Напряжение M-1 (26В)
		/// </summary>
		public float Main_M1 { get; set; }

		/// <summary>
		/// Напряжение M-2 (26В)
		/// </summary>
		public float Main_M2 { get; set; }

		/// <summary>
		/// Laser_Power and LaserVoltageChange have no summary; the shown code sets no default, so
		/// they start at 0 and false.
		/// </summary>
		public float Laser_Power { get; set; }
		public bool LaserVoltageChange { get; set; }
	}
}
