/*
 * Holds a unit's UTC offset as hour and minute strings, together with short standard and daylight
 * zone names and a daylight-saving flag, and builds the argument string of a time zone command
 * from them. The parameterless constructor fills these from the local machine's zone, while the
 * other constructor takes them as given. GetTimeZoneSeconds turns hours and minutes into signed
 * seconds, SetTimeZoneSeconds goes the other way, and GetTimeZoneCmdArgs recomputes the seconds
 * before joining the fields. Of the setters, only DstIsObserved raises a change notification.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;

namespace JSD60Lib.Model
{
	// This is the mechanism that makes the dropdown menus possible, without any extraneous event code in the views code behind
	public class UnitTimeZone : BindableObject
	{
		private string _TimeZoneHours;
		private string _TimeZoneMinutes;
		private string _TimeZoneNameStd;
		private string _TimeZoneNameDst;
		private string _TimeZoneName;
		private bool _dstIsObserved;
		private string _TimeZoneSeconds;
		static class Const
		{
			public static int MaxTimeZoneName = 9;
		}

		public UnitTimeZone()
		{
			GetTimeZoneHere();
		}

		public UnitTimeZone(string tzHours, string tzMinutes, string tzNameStd, string tzNameDst, bool tzDsObserved)
		{
			_TimeZoneHours = tzHours;
			_TimeZoneMinutes = tzMinutes;
			_TimeZoneNameStd = tzNameStd;
			_TimeZoneNameDst = tzNameDst;
			_dstIsObserved = tzDsObserved;
			if (tzDsObserved)
				_TimeZoneName = tzNameDst;
			else
				_TimeZoneName = tzNameStd;
			// This keeps _TimeZoneSeconds consistent with the supplied strings. Non-numeric hours
			// or minutes make Convert.ToInt32 throw.
			GetTimeZoneSeconds();
		}

		// This gets all time zone data since all is recreated later
		private void GetTimeZoneHere()
		{
			var timeZoneObj = TimeZone.CurrentTimeZone;
			var currDate = DateTime.Now;
			DateTime utcTime = timeZoneObj.ToUniversalTime(currDate);
			TimeSpan utcOffset = timeZoneObj.GetUtcOffset(currDate);
			_TimeZoneHours = utcOffset.Hours.ToString();
			// The hours keep the sign and the minutes are stored unsigned and zero-padded, so an
			// offset of -03:30 becomes Hours "-3" and Minutes "30".
			_TimeZoneMinutes = Math.Abs(utcOffset.Minutes).ToString("D2");
			_TimeZoneNameStd = ShortTimeZoneFormat(timeZoneObj.StandardName);
			_TimeZoneNameDst = ShortTimeZoneFormat(timeZoneObj.DaylightName);
			if (timeZoneObj.IsDaylightSavingTime(currDate))
			{
				_dstIsObserved = true;
				_TimeZoneName = _TimeZoneNameDst;
			}
			else
			{
				_dstIsObserved = false;
				_TimeZoneName = _TimeZoneNameStd;
			}
		}

		// See https://msdn.microsoft.com/en-us/library/ms912391(v=winembedded.11).aspx
		// WinXP DST settings are not retained

		private string ShortTimeZoneFormat(string timeZoneName)
		{
			// Each space-separated word contributes its first letter, and words starting with "("
			// are skipped, so "Pacific Standard Time" gives "PST".
			var splitStr = timeZoneName.Split(' ');
			string tz = string.Empty;
			foreach (var item in splitStr)
			{
				if (item[0] != '(')
					tz = tz + item[0];
			}
			return tz;
		}

		public void GetTimeZoneSeconds()
		{
			int tzh = Convert.ToInt32(_TimeZoneHours);
			int tzm = Convert.ToInt32(_TimeZoneMinutes);
			// The minutes take the sign of the hours: "-3" and "30" give -10800 - 1800 = -12600.
			long seconds = tzh * 60L * 60L; // hms (hours)
			if (seconds >= 0)
				seconds += tzm * 60L;						   // hms (minutes)
			else
				seconds += tzm * 60L * -1;
			_TimeZoneSeconds = seconds.ToString();
		}

		public void SetTimeZoneSeconds(long tzSecs)
		{
			// Integer division truncates toward zero: for -12600, hours = -3 and the remainder
			// -1800 / 60 gives -30, which is flipped to "30".
			long hours = tzSecs / 3600;
			long mins = (tzSecs - (hours * 3600)) / 60;
			_TimeZoneHours = hours.ToString();
			if (mins >= 0)
			{
				_TimeZoneMinutes = mins.ToString("D2"); // pad leading zeros
				return;
			}
			mins = mins * -1;
			_TimeZoneMinutes = mins.ToString("D2"); // pad leading zeros
		}

		public string GetTimeZoneCmdArgs()
		{
			GetTimeZoneSeconds();
			string dstIsObs;
			if (_dstIsObserved)
				dstIsObs = "1";
			else
				dstIsObs = "0";

			// The fields are tab-separated, e.g. "-18000\t1\tEST\tEDT".
			return _TimeZoneSeconds + "\t" + dstIsObs + "\t" + _TimeZoneNameStd + "\t" + _TimeZoneNameDst;
		}

		#region Bound Members
		//used by the dropdown menu.
		public string Hours
		{
			get { return _TimeZoneHours; }
			set
			{
				// The Hours and Minutes setters raise no notification and leave _TimeZoneSeconds
				// stale until GetTimeZoneSeconds runs.
				if (value != _TimeZoneHours)
				{
					_TimeZoneHours = value;
				}
			}
		}

		//used by the dropdown menu.
		public string Minutes
		{
			get { return _TimeZoneMinutes; }
			set
			{
				if (value != _TimeZoneMinutes)
				{
					_TimeZoneMinutes = value;
				}
			}
		}

		public string StdNameTimeZone
		{
			get { return _TimeZoneNameStd; }
			set
			{
				if (value != _TimeZoneNameStd)
				{
					// Names longer than nine characters keep only their first nine.
					_TimeZoneNameStd = value.Length > Const.MaxTimeZoneName ? value.Remove(Const.MaxTimeZoneName) : value.NotNullEmpty();
				}
			}
		}

		public string DstNameTimeZone
		{
			get { return _TimeZoneNameDst; }
			set
			{
				if (value != _TimeZoneNameDst)
				{
					_TimeZoneNameDst = value.Length > Const.MaxTimeZoneName ? value.Remove(Const.MaxTimeZoneName) : value.NotNullEmpty();
				}
			}
		}

		public string TimeZoneName
		{
			get { return _TimeZoneName; }
			set
			{
				if (value != _TimeZoneName)
				{
					_TimeZoneName = value.Length > Const.MaxTimeZoneName ? value.Remove(Const.MaxTimeZoneName) : value.NotNullEmpty();
				}
			}
		}

		public bool DstIsObserved
		{
			get { return _dstIsObserved; }
			set
			{
				if (value != _dstIsObserved)
				{
					_dstIsObserved = value;
					RaisePropertyChanged("DstIsObserved");
				}
			}
		}
		#endregion // Bound Members
	}

}
