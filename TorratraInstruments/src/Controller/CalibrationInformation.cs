#region Using Directives

using System.Collections.Generic;

#endregion Using Directives

namespace Torratra.Instruments.Controller
{
	/// <summary>
	///   Техническая информация от спектрометра
	/// </summary>
	public class CalibrationInformation
	{
		/// <summary>
		/// Peaks starts empty, never null, so callers can add to it at once.
		/// </summary>
		public CalibrationInformation()
		{
			Peaks = new List<CalibrationPeak>();
		}

		/// <summary>
		///   Массив звиссимости сдвига пиков сравнения
		/// </summary>
		public List<CalibrationPeak> Peaks { get; set; }

		/// <summary>
		/// One reference peak matched against the measured spectrum.
		/// </summary>
		public class CalibrationPeak
        {
            /// <summary>
            /// List of ideal peaks
            /// </summary>
            public float Ideal { get; set; }
            /// <summary>
            /// List of peaks found in experimental data
            /// </summary>
            public float Found { get; set; }
            /// <summary>
            /// Diffrence between actual and ideal peaks
            /// </summary>
            public float Delta { get; set; }

		}
	}
}
