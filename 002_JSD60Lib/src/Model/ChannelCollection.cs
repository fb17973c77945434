using JSD60Lib.Properties;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.ComponentModel;

namespace JSD60Lib.Model
{
  [Serializable]
  public class ChannelCollection : ObservableCollection<Channel>
  {
    [NonSerialized]
    private Auditorium _auditorium;

    // This represents the new enum for generator mode.
    public enum GeneratorMode { Pink, _100Hz, _1kHz, _10kHz, Sweep }
    [NonSerialized]
    private GeneratorMode _generatorMode;
    // This holds the current unit setting of the generator freq.
    // -1 = pink, -2 = sweep
    [NonSerialized]
    private long _unitGeneratorFreq;

    // constructor
    public ChannelCollection()
    {
      // Set the generator frequency to pink
      _generatorMode = ChannelCollection.GeneratorMode.Pink;
      // -1 stands for pink, matching the default mode set above.
      _unitGeneratorFreq = -1;
    }

    #region Assignment
    /// <summary>
    /// Each channel gets the auditorium as well, because the channels also use it for their own
    /// settings.
    /// </summary>
    internal void AssignAuditorium(Auditorium auditorium)
    {
      _auditorium = auditorium;
      foreach (var channel in this)
      {
        channel.AssignAuditorium(_auditorium);
      }
    }
    #endregion

    public string ReportChannelsConfiguration()
    {
      string result = "# Channel Configurations.\r\n";
      int count = 0;
      foreach (var c in this)
      {
        // Only the first UnitChannels entries are reported, as in ExchangeDeviceParams.
        if (count++ == _auditorium.UnitControl.UnitChannels)
          break;
        result += c.ReportChannelConfiguration();
      }
      return result;
    }

    #region Channels Operation
    // This method reads the generator settings from the unit and then
    // exchanges the parameters of each channel in use.
    public void ExchangeDeviceParams(bool send)
    {
      JSDCommand cmd;
      JSDDataSource ds = JSDDataSource.Instance;

      // These are nominally the entry points to obtain setup of each variable
      // related to the channel configuration.
      string jcmd = "jsd60.sys.generator_frequency";
      if (!send)
      {
        cmd = new JSDCommand(_auditorium.Connection, jcmd);
        ds.IOCP.DispatchJSDCommand(cmd);
        if (cmd.WaitForResponse())
        {
          GenModeResp(cmd);
        }
      }

      jcmd = "jsd60.sys.generator";
      if (!send)
      {
        cmd = new JSDCommand(_auditorium.Connection, jcmd);
        ds.IOCP.DispatchJSDCommand(cmd);
        if (cmd.WaitForResponse())
        {
          GeneratorResp(cmd);
        }
      }

      int count = 0;
      foreach (var c in this)
      {
        // Channels past the unit's channel count are skipped, so only the first UnitChannels
        // entries are exchanged.
        if (count++ == _auditorium.UnitControl.UnitChannels)
          break;
        c.ExchangeDeviceParams(send);
      }
    }

    // This method is supplied a delta bitmask and the following occurs:
    // 1. Update any unit level parameters
    // 2. Hand off the update to the channel level.
    internal void UpdateDelta(long delta)
    {
      // Test for bit ~ generator
      if ((delta & (long)Connection.DeltaFlags.Generator) != 0)
      {
        JSDCommand cmd, cmd2;

        cmd = new JSDCommand(_auditorium.Connection,
          "jsd60.sys.generator");

        cmd2 = new JSDCommand(_auditorium.Connection,
          "jsd60.sys.generator_frequency");

        JSDDataSource ds = JSDDataSource.Instance;

        ds.IOCP.DispatchJSDCommand(cmd);
        // If either reply is missing, no generator state is applied, so channel flags and the mode
        // are never taken from a half-finished read; the channels below are still updated.
        if (cmd.WaitForResponse())
        {
          ds.IOCP.DispatchJSDCommand(cmd2);
          if (cmd2.WaitForResponse())
          {
            // Raising DeferUnitUpdate stops the GenMode setter from sending the value it just read
            // back to the unit.
            _auditorium.Config.DeferUnitUpdate = true;
            GeneratorResp(cmd);
            GenModeResp(cmd2);
            _auditorium.Config.DeferUnitUpdate = false;
          }
        }
      }

      foreach (var c in this)
      {
        c.UpdateDelta(delta);
      }
    }

    private void GeneratorResp(JSDCommand cmd)
    {
      int genEntireField = 0;

      if (Int32.TryParse(cmd.Result[0].Trim(), out genEntireField))
      {
        int cid, cidbits;
        foreach (var channel in this)
        {
          cid = Convert.ToInt32(channel.ChannelIdCode);
          // find the bit for that channel
          cidbits = cid.IntToBit();
          // bitwise to find that channel
          // should be referenced to the generator status.
          if ((genEntireField & cidbits) > 0)
          {
            channel.GeneratorActive = true;
          }
          else
          {
            channel.GeneratorActive = false;
          }
        }
      }
    }

    /// <summary>
    /// This set state of the generator freq from the unit
    /// </summary>
    /// <param name="cmd"></param>
    private void GenModeResp(JSDCommand cmd)
    {
      // The unit replies "pink" or "sweep" as words and fixed tones as a number, so the words are
      // checked first and the number is parsed only after both fail.
      if (cmd.Result[0].Trim() == "pink")
      {
        _unitGeneratorFreq = -1;
        GenMode = GeneratorMode.Pink;
        return;
      }; if (cmd.Result[0].Trim() == "sweep")
      {
        _unitGeneratorFreq = -2;
        GenMode = GeneratorMode.Sweep;
        return;
      }
      long myLong = 0;
      // Only 10000, 100000 and 1000000 are accepted as fixed tones, the unit-scaled forms of 100
      // Hz, 1 kHz and 10 kHz. Any other reply is logged, and GenMode is left unchanged because the
      // switch below matches no case.
      if (!Int64.TryParse(cmd.Result[0], out myLong) ||
        (myLong != 10000 && myLong != 100000 && myLong != 1000000))
      {
        JSDDataSource.Instance.LogSystemMessage(String.Format(Resources.ParseResultFailed,
          cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
      }
      double holdDouble = myLong.FromUnitLong();
      switch ((long)holdDouble)
      {
        case 100: _unitGeneratorFreq = 100; GenMode = GeneratorMode._100Hz; break;
        case 1000: _unitGeneratorFreq = 1000; GenMode = GeneratorMode._1kHz; break;
        case 10000: _unitGeneratorFreq = 10000; GenMode = GeneratorMode._10kHz; break;
      }
    }

    public void ChangeActiveGeneratorChannel(Channel newChannel)
    {
      string msg = JSDDataSource.Instance.resourceManager.GetString("GeneratorOnChannels");

      using System.Drawing.Icon icon =
        new System.Drawing.Icon(System.Drawing.SystemIcons.Exclamation, 40, 40);
      using System.Drawing.Bitmap obitmap = icon.ToBitmap();

      // if any are on, disable them unless the new channel is an LFE channel
      var activeChannels = from c in _auditorium.Config.ChannelsCol
                    where c.GeneratorActive == true
                    select c;

      // If no channel is active yet, nothing changes here, and newChannel is not switched on
      // either.
      if (activeChannels.Count() > 0)
      {
        // Deferring unit updates while the flags change stops the setters from sending anything to
        // the unit until the switch-over is finished.
        _auditorium.Config.DeferUnitUpdate = true;
        foreach (var c in activeChannels)
        {
          // When the new channel is LFE1 or LFE2, the channels already on stay on and are named in
          // the warning. Any other new channel switches them all off, leaving only itself on.
          if (newChannel.ChannelId == Channel.Channels.LFE1 ||
            newChannel.ChannelId == Channel.Channels.LFE2)
          {
            // append all the names
            msg = msg + "  " + c.Name;
          }
          else
          {
            c.GeneratorActive = false;
          }
        }
        if (newChannel.ChannelId == Channel.Channels.LFE1 ||
          newChannel.ChannelId == Channel.Channels.LFE2)
        {
          _auditorium.ShowStatusMessage(msg, obitmap, 5000);
        }
        _auditorium.Config.DeferUnitUpdate = false;
        newChannel.GeneratorActive = true;
      }
    }
    #endregion
    #region Properties

    public GeneratorMode GenMode
    {
      get { return _generatorMode; }
      set
      {
        if (value != _generatorMode)
        {
          _generatorMode = value;
          OnPropertyChanged(new PropertyChangedEventArgs("GenMode"));
          // The new mode is sent only when updates are not deferred and the connection is up.
          // Otherwise only the local value and the change notification are updated.
          if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
          {
            string stringToSend;
            double holdDouble = -1;

            switch (_generatorMode)
            {
              case GeneratorMode._100Hz: holdDouble = 100; break;
              case GeneratorMode._1kHz: holdDouble = 1000; break;
              case GeneratorMode._10kHz: holdDouble = 10000; break;
              case GeneratorMode.Pink: holdDouble = -1; break;
              case GeneratorMode.Sweep: holdDouble = -2; break;
            }
            // Each mode is scaled by ToUnitLong(2) before sending, so pink (-1) becomes -100 and
            // sweep (-2) becomes -200, and the checks below look for those values; 1 kHz goes out
            // as 100000.
            _unitGeneratorFreq = holdDouble.ToUnitLong(2);
            if (_unitGeneratorFreq == -100)
            {
              stringToSend = "pink";
            }
            else if(_unitGeneratorFreq == -200)
            {
              stringToSend = "sweep";
            } else
            {
              stringToSend = _unitGeneratorFreq.ToString();
            }

            JSDDataSource.Instance.IOCP.DispatchJSDCommand(
            new JSDCommand(_auditorium.Connection,
            "jsd60.sys.generator_frequency\t" + stringToSend));
          }
        }
      }
    }
    #endregion
  }
}
