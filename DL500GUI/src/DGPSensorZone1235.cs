using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace DL500GUI
{
	/// <summary>
	/// Zone sensor of a DGP1235: the zone sensor dialog with the 1235 sensor types and the sensor
	/// ID stored in the 1235 digit order, as DGPSensorFob1235 does for fobs.
	/// </summary>
	internal class DGPSensorZone1235 : DGPSensorZone
	{
		public DGPSensorZone1235()
		{
		}

		public DGPSensorZone1235(Dictionary<string, int> fields, string tableName, DbCommand dbComm,
			TypeMaker typeMaker, PropBag.ServiceFunction svrFun)
			: base(fields, tableName, dbComm, typeMaker, svrFun)
		{
		}

		protected override void SetSensorTypes()
		{
			mAllSensorTypes = mTypeMaker.GetDefType("WirelessDGPSensorType1235");
		}

		protected override string GetGUISensorID()
		{
			if (mFieldsData["SENSOR_ID"] == null)
			{
				return null; // no sensor id assigned
			}
			return DGPSensor.GetInvertedToGUI((int)mFieldsData["SENSOR_ID"]);
		}

		/// <summary>
		/// The sensor ID text is read as hex before conversion to the DB form.
		/// </summary>
		protected override int GetDBSensorID()
		{
			return DGPSensor.GetInvertedToDB(Int32.Parse(sensorID.Text, NumberStyles.AllowHexSpecifier));
		}
	}
}
