/*
 * Keeps a full multichannel audio unit configuration as a bindable, serializable model: channels,
 * formats, graphic and parametric EQs, crossovers, headroom, channel layout, NTP and SNMP
 * settings. It stays in step with a connected device through tab-separated text commands. A Config
 * is built by the constructor, by New, or by Load, which either runs a binary import or hands the
 * file to ConfigFile for deserialization; AssignAuditorium, called directly or from the
 * deserialization callback, then wires it to an Auditorium. ExchangeDeviceParams pushes or pulls
 * everything in a fixed order, UpdateDelta re-reads only the parts flagged in a change mask, and
 * property setters send single commands unless updates are deferred or the connection is down.
 * Flash saves finish in a response event and SD-card backups run on a worker thread guarded by a
 * mutex.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using JSD60Lib.Properties;

#pragma warning disable 169
namespace JSD60Lib.Model
{
    /// <summary>
    /// Serialization carries only the fields without [NonSerialized]. The selection views and
    /// network info are rebuilt in AssignAuditorium, which IDeserializationCallback runs once the
    /// whole object graph exists.
    /// </summary>
    [Serializable]
    public class Config : BindableObject, IDeserializationCallback
#pragma warning restore 169
    {
        /// <summary>
        /// Length limits for the SNMP text setters: longer input keeps only its first 39
        /// characters.
        /// </summary>
        private static class Const
        {
            public static int MaxCommunityWrite = 39;
            public static int MaxCommunityRead = 39;
            public static int MaxContact = 39;
            public static int MaxDescription = 39;
            public static int MaxLocation = 39;
        }

        /// <summary>
        /// The first six members index chnlConfigBtnText by their numeric value, so this order and
        /// that array must change together. NumConfigurations and INVALID have no label, and
        /// SetActiveChannels replaces either with ChConfig7_1DS before it looks up a label.
        /// </summary>
        public enum ChannelConfiguration
        {
            chConfigDriveIn,
            ChConfig5_1,
            ChConfig5_1Biamp,
            ChConfig7_1SDDS,
            ChConfig7_1DS,
            chConfig7_1DSBiamp,
            NumConfigurations,
            INVALID
        }

        /// <summary>
        /// Milliseconds. It is the read timeout while saving to flash, one slice of
        /// BackupWaitToComplete's wait, and the base for status-message durations, tripled for the
        /// flash-save message.
        /// </summary>
        private const int _saveSettingsTimeout = 2000;
        private const ChannelConfiguration DefaultChannelConfig = ChannelConfiguration.ChConfig5_1;

        /// <summary>
        /// Full path of the speaker library file; SpkrLibFileName returns only the part after the
        /// last backslash.
        /// </summary>
        [NonSerialized]
        private string _spkrLibFileName;
        /// <summary>
        /// Button labels indexed by ChannelConfiguration value; SetActiveChannels and
        /// GetChanConfigResp copy the matching entry into _chnlConfigBtnText.
        /// </summary>
        [NonSerialized] 
        private static string[] chnlConfigBtnText = new string[]{"Drive In", "5.1", "5.1 Biamp", "7.1SDDS Lc/Rc", "7.1DS Lrs/Rrs", "7.1DS Biamp" };

        /// <summary>
        /// Label currently shown for the layout, kept in step with _channelConfig by
        /// SetActiveChannels and GetChanConfigResp.
        /// </summary>
        private string _chnlConfigBtnText;
        private ChannelConfiguration _channelConfig;
        /// <summary>
        /// Dotted address text. Commands carry it with each dot replaced by a tab, and GetNtpResp
        /// rebuilds it from four reply fields.
        /// </summary>
        private string _ntpIpAddress;
        private bool _ntpEnable;
        /// <summary>
        /// The SNMP strings are limited to 39 characters when set through their properties; values
        /// read back from the device are stored without that limit.
        /// </summary>
        private string _snmpCommunityWrite;
        private string _snmpCommunityRead;
        private string _snmpContact;
        private string _snmpDescription;
        private string _snmpLocation;
        /// <summary>
        /// Source of the connection, UnitControl and the current Config for every device-facing
        /// member. It is null until AssignAuditorium runs, so those members cannot be used before
        /// then.
        /// </summary>
        [NonSerialized]
        private Auditorium _auditorium;
        private TheaterInfo _theaterInfo;
        /// <summary>
        /// Not serialized, so AssignAuditorium creates a new instance each time it runs.
        /// </summary>
        [NonSerialized]
        private NetworkInfo _networkInfo;
        /// <summary>
        /// The setter and GetPowerOnFormatResp hold this to a format whose numeric value is 5 or
        /// less, or to LastSelected.
        /// </summary>
        private Format.Formats _powerOnFormat;
        [NonSerialized] 
        private BLUlink _bluLink;
        /// <summary>
        /// One list shared by all instances, filled once by the static constructor and exposed as
        /// PowerOnFormats.
        /// </summary>
        [NonSerialized] 
        private static ObservableCollection<Format.Formats> _powerOnFormats;
        /// <summary>
        /// Default WPF view over _formats. Its current item is the selected format, and its
        /// CurrentChanged event runs Format_CurrentChanged.
        /// </summary>
        [NonSerialized]
        private ListCollectionView _formatsView;
        private FormatCollection _formats;
        /// <summary>
        /// Default WPF view over _channels. Every Selected... property reads its current item, and
        /// its CurrentChanged event runs Channel_CurrentChanged.
        /// </summary>
        [NonSerialized]
        private ListCollectionView _channelView;
        /// <summary>
        /// Filled in channel-id order, so code here uses the channel id as the index into this
        /// collection, _peqs, _crossovers and _eqs alike.
        /// </summary>
        private ChannelCollection _channels;
        private PEQCollection _peqs;
        private CrossoverCollection _crossovers;
        /// <summary>
        /// Nine EQ objects held in a plain Array, one per channel, at slot (int)channel id.
        /// </summary>
        private Array _eqs;

        /// <summary>
        /// Nullable for binding. Every writer in this class sets the two view flags to opposite
        /// values according to the EQ mode.
        /// </summary>
        private bool? _GraphicEQView;
        private bool? _ParametricEQView;
                
        /// <summary>
        /// Selects which EQ set ExchangeDeviceParams, FlattenSelectedEQ and CopyEqChnl work on; not
        /// serialized.
        /// </summary>
        [NonSerialized]
        private bool _parametricEQ;
        /// <summary>
        /// The headroom value the UI uses. The constructor, the Headroom setter and GetHeadroomResp
        /// keep it paired with _unitHeadroom, its device form.
        /// </summary>
        private double _headroom;
        /// <summary>
        /// Device form of the headroom: it is sent as-is in commands and reports, and device
        /// replies land here first.
        /// </summary>
        private long _unitHeadroom;
        [NonSerialized] 
        private BarLabelDisplay _barLableDisplay;
        [NonSerialized] 
        private bool _SurroundDelayAvail;
        [NonSerialized] 
        private bool _backSurroundsChannelsAvail;
        /// <summary>
        /// Setters check this flag on _auditorium.Config, not on themselves. When it is set there,
        /// they change local state and send nothing.
        /// </summary>
        [NonSerialized] 
        private bool _deferUnitUpdate;
        /// <summary>
        /// Static hand-off slot. Load sets it before deserializing or importing, and
        /// OnDeserialization and the import read it because neither receives the auditorium as an
        /// argument.
        /// </summary>
        [NonSerialized] 
        private static Auditorium _serializingAuditorium;
        /// <summary>
        /// Created on first use by BackupToSDCard. The mutex marks a backup in progress,
        /// _backupStart tells the caller the worker has started, and _backupComplete is signalled
        /// when the worker finishes.
        /// </summary>
        [NonSerialized] 
        private Mutex _backupMutex;
        [NonSerialized] 
        private AutoResetEvent _backupStart;
        [NonSerialized] 
        private AutoResetEvent _backupComplete;

        /// <summary>
        /// With _savingSDandFlashMsg, this carries SaveUnitSettings' arguments to
        /// saveSettings_ResponseReceived, which runs later when the reply arrives. A second call
        /// before that reply replaces both values.
        /// </summary>
        [NonSerialized] 
        private bool _disconnectAfterSaving;
        [NonSerialized] 
        private bool _savingSDandFlashMsg;

        /// <summary>
        /// Save clears this flag; nothing in this class sets it.
        /// </summary>
        [NonSerialized] 
        private bool _isDirty;


        /// <summary>
        /// Power-on choices are every format from FormatDig1 through numeric value 5, then
        /// LastSelected. The setter and GetPowerOnFormatResp use the same cut-off of 5, and the
        /// import picks entry 0.
        /// </summary>
        static Config()
        {
            _powerOnFormats = new ObservableCollection<Format.Formats>();
            for (Format.Formats fmt = Format.Formats.FormatDig1; (int)fmt <= 5; fmt++)
            {
                _powerOnFormats.Add(fmt);
            }
            _powerOnFormats.Add(Format.Formats.LastSelected);
        }

        /// <summary>
        /// Builds a complete default configuration without an auditorium. SetActiveChannels
        /// therefore runs with _auditorium null, and that is the case in which it leaves channel
        /// index 4 active.
        /// </summary>
        public Config()
        {
            _theaterInfo = new TheaterInfo();
            // Default power-on input until a device reply or the import replaces it.
            _powerOnFormat = Format.Formats.FormatAnalog2;

            // build formats
            _formats = new FormatCollection();
            // Formats from FormatDig1 through numeric value 6, one more than the power-on list
            // offers. AssignAuditorium selects index 3, and the import writes trims into indices 5
            // and 6.
            for (Format.Formats fmt = Format.Formats.FormatDig1; (int)fmt <= 6; fmt++)
            {
                _formats.Add(new Format(fmt));
            }

            // Nine slots, matching the channel loop below, which fills slot (int)chid for each
            // channel.
            _eqs = Array.CreateInstance(typeof(EQ), 9); 

            // build channels
            _channels = new ChannelCollection();
            _peqs = new PEQCollection();
            _crossovers = new CrossoverCollection();
            // Channel ids up to numeric value 8. Each id gets a channel, PEQ, crossover and EQ in
            // the same order, which is what lets later code index every collection by the id.
            for (var chid = Channel.Channels.Left; (int)chid <= 8; chid++)
            {
                var channel = new Channel(chid);
                // All channels start active; SetActiveChannels below turns off the ones the layout
                // does not use.
                channel.Active = true;
                _channels.Add(channel);
                var peq = new PEQ(chid);
                _peqs.Add(peq);
                // Each crossover is told whether its channel supports a crossover.
                var crossover = new Crossover(chid, channel.ChannelXoverAvail);
                _crossovers.Add(crossover);
                _eqs.SetValue(new EQ(channel), (int)chid);
                
            }

            // Start in graphic EQ mode, matching _parametricEQ being false.
            _GraphicEQView = true;
            _ParametricEQView = false;
            _parametricEQ = false;

            // Created here because the field is not serialized; AssignAuditorium later links it to
            // the auditorium.
            _bluLink = new BLUlink();

            // Default headroom of -6, which HeadroomBtnText shows as 26 dB.
            _headroom = -6.0;
            _unitHeadroom = _headroom.ToUnitLong();
            _barLableDisplay = new BarLabelDisplay();

            // Set through the field because the ChannelConfig setter dereferences _auditorium,
            // which is still null here.
            _channelConfig = ChannelConfiguration.ChConfig5_1;
            SetActiveChannels();
            // Defaults for NTP and SNMP. AssignAuditorium refills the NTP address and the two
            // community strings if they come back null.
            _ntpIpAddress = "169.229.70.95";

            _snmpCommunityWrite = "snmp_wr";
            _snmpCommunityRead = "snmp_rd";
            _snmpContact = "support";
            _snmpDescription = "JSD60";
            _snmpLocation = "examplecorp";
        }

        /// <summary>
        /// Links this config and every child model to the auditorium, rebuilds the non-serialized
        /// network info and selection views, and selects format index 3 and the first channel. Any
        /// exception stops the wiring at that point and is logged. It is shown in a message box
        /// posted to the UI synchronization context and is not propagated.
        /// </summary>
        public void AssignAuditorium(Auditorium auditorium)
        {
            // Stored before the try, so handlers and setters can reach the auditorium even if
            // later wiring throws.
            _auditorium = auditorium;
            try
            {
                _theaterInfo.AssignAuditorium(auditorium);
                _networkInfo = new NetworkInfo();
                _networkInfo.AssignAuditorium(auditorium);
                _formats.AssignAuditorium(auditorium);

                // Fields that come out of deserialization as null get defaults here; newly built
                // objects already have the constructor's values.
                if (_ntpIpAddress == null)
                {
                    _ntpIpAddress = "69.25.96.13";
                }
                if (_snmpCommunityWrite == null)
                {
                    _snmpCommunityWrite = "snmp_wr";
                }
                if (_snmpCommunityRead == null)
                {
                    _snmpCommunityRead = "snmp_rd";
                }

                _crossovers.AssignAuditorium(auditorium);
                _channels.AssignAuditorium(auditorium);
                foreach (EQ eq in _eqs)
                {
                    eq.AssignAuditorium(auditorium);
                }
                foreach (var peq in _peqs)
                {
                    peq.AssignAuditorium(auditorium);
                }
                _bluLink.AssignAuditorium(auditorium);
                // The default view is shared by every binding to the same collection, so the
                // selection set here is the one the UI shows.
                _formatsView = CollectionViewSource.GetDefaultView(_formats) as ListCollectionView;
                _channelView = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                _channelView.CurrentChanged += Channel_CurrentChanged; // maintain currently selected channel
                _formatsView.CurrentChanged += Format_CurrentChanged; // maintain currently selected format

                // set some state
                _formats[3].FormatSelected = true;
                // Index 3 is marked selected just above and made current here. The move raises
                // CurrentChanged, so Format_CurrentChanged runs now and notifies every channel.
                _formatsView.MoveCurrentTo(_formats[3]);
                // This move runs Channel_CurrentChanged, which calls UnitControl on the auditorium
                // just assigned.
                _channelView.MoveCurrentToFirst();

                _barLableDisplay.AssignAuditorium(auditorium);
            }
            catch (Exception exc)
            {
                JSDDataSource.Instance.LogSystemMessage("Failed to load configuration file '" + exc.Message + "'");
                // Posting to the synchronization context shows the box on the UI thread even when
                // loading runs on another thread.
                JSDDataSource.Instance.SyncContext.Post(_ => MessageBox.Show(exc.Message, "Config File Problem", MessageBoxButton.OK, MessageBoxImage.Asterisk), null);
            }
        }

        /// <summary>
        /// The Selected... getters read the view's current item, so their bindings refresh only
        /// when these names are raised. Auto-EQ availability follows the selected channel as well.
        /// </summary>
        private void Channel_CurrentChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("SelectedChannel");
            RaisePropertyChanged("SelectedCrossover");
            RaisePropertyChanged("SelectedEQ");
            _auditorium.UnitControl.UpdateAutoEqEnable();
        }

        /// <summary>
        /// SelectedEQ is re-raised for a format change too, and each channel is told that the
        /// format changed.
        /// </summary>
        private void Format_CurrentChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("SelectedEQ");
            foreach (var chnl in _channels)
            {
                chnl.NotifyFormatChanged();
            }
        }

        /// <summary>
        /// Sends the generator mask once per call without waiting for a reply. It does so only when
        /// updates are not deferred and the connection is up; otherwise nothing is sent or queued.
        /// </summary>
        internal void NotifyGeneratorChanged()
        {
            if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
            {
                int generatorMask = 0;
                int nthChnl = 0;
                foreach (var chl in _channels)
                {
                    if (chl.GeneratorActive)
                    {
                        // SetBit is applied to nthChnl, which stays 0, and its result is OR'ed
                        // into generatorMask.
                        generatorMask |= nthChnl.SetBit(Convert.ToInt32(chl.ChannelIdCode));
                    }
                }
                // The mask travels as decimal text after a tab.
                var cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.generator\t" + generatorMask);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            }
        }

        /// <summary>
        /// Runs after the formatter has rebuilt the whole graph, so the child collections exist. It
        /// takes the auditorium from the static slot that Load filled.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            AssignAuditorium(_serializingAuditorium);
        }

        /// <summary>
        /// Writes through a ConfigFile built from the auditorium, so the auditorium's current state
        /// is what gets saved. IsDirty clears only on success, and a failure is shown in a message
        /// box on the calling thread, not rethrown.
        /// </summary>
        public void Save(string filepath)
        {
            try
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format("Saving configuration to file '{0}'", Path.GetFileName(filepath)));
                var cf = new ConfigFile(_auditorium);
                cf.SaveConfiguration(filepath);
                IsDirty = false;
            }
            catch (Exception exc)
            {
                MessageBox.Show(string.Format(JSDDataSource.Instance.resourceManager.GetString("ErrorMsg_CouldNotSave"), exc.Message),
                    JSDDataSource.Instance.resourceManager.GetString("ErrorTitle_CouldNotSave"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Imports a configuration previously saved from a JSD80.
        /// </summary>
        /// <param name="stream">The open file</param>
        /// <returns>The imported config object</returns>
        public static Config ImportFromJSD80(FileStream stream)
        {
            // A fresh default config supplies every value the file does not carry.
            var cfg = new Config();
            cfg.AssignAuditorium(_serializingAuditorium);
            // Deferring first makes the setters used below change only local state and send
            // nothing to the device.
            cfg.DeferUnitUpdate = true;
            _serializingAuditorium.Config = cfg; // necessary since AssignAuditorium expects this to be set.

            // Reads the four-byte version word. If every bit of 0x12340000 is set, those bits are
            // XORed away; for example, 0x12340005 becomes 5.
            byte[] versionBytes = new byte[4];
            stream.Read(versionBytes, 0, 4);
            int version = BitConverter.ToInt32(versionBytes, 0);
            if ((version & 0x12340000) == 0x12340000)
            {
                version ^= 0x12340000;
            }

            // Two 64-byte blocks of eight-byte doubles: input gains, then output gains. Each is
            // read at the channel's raw index times 8.
            byte[] inGains = new byte[64];
            byte[] outGains = new byte[64];
            stream.Read(inGains, 0, 64);
            stream.Read(outGains, 0, 64);
            // For each channel this reads the gains from the blocks above, then 216 bytes of EQ
            // curve straight from the stream, so curves appear in the file in this loop's order.
            for (Channel.Channels idCode = Channel.Channels.Left; (int)idCode <= 8; idCode++)
            {
                // convert the jsd80 ids to jsd60 ids.
                int nthChannel = (int)idCode;
                // The raw id selects the offset into the gain blocks, and the remapped nthChannel
                // selects the EQ. Ids from 4 up shift down by one, then LFE1 moves up one and LS
                // down one; for example, id 2 stays 2, and id 6 becomes 5 unless it is LFE1 or LS.
                int nthChnlReal = nthChannel;
                if ((int)idCode >= 4)
                {
                    nthChannel--;
                }
                if (idCode == Channel.Channels.LFE1)
                {
                    nthChannel++;
                }
                else if (idCode == Channel.Channels.LS)
                {
                    nthChannel--;
                }
                

                // load in gains
                var eq = cfg._eqs.GetValue(nthChannel) as EQ;
                // Band 0 takes the input gain and band 28 the output gain; the bands between them
                // come from the curve block.
                eq.Bands.ElementAt(0).Value = BitConverter.ToDouble(inGains,nthChnlReal * 8);
                eq.Bands.ElementAt(28).Value = BitConverter.ToDouble(outGains, nthChnlReal * 8);

                // load in per-channel EQ curves.
                var eqData = new byte[216];
                // 27 doubles, one for each band from _40 through numeric value 27.
                stream.Read(eqData, 0, 216); 

                for (EQBand.Bands i = EQBand.Bands._40; (int)i <= 27; i++)
                {
                    // Band i is the (i-1)th double of the block; for example, band 27 starts at
                    // byte 208, the last eight of the 216.
                    int j = (int)i - 1;
                    eq.Bands.ElementAt((int)i).Value = BitConverter.ToDouble(eqData, j * 8);
                }
            }

            // Channel gains are eight-byte doubles. Mutes and polarities use four-byte slots, of
            // which BitConverter.ToBoolean reads only the first byte, any non-zero byte meaning
            // true.
            byte[] chnlGains = new byte[64];
            byte[] chnlMutes = new byte[32];
            byte[] chnlPolarities = new byte[32];
            stream.Read(chnlGains, 0, 64);
            stream.Read(chnlMutes, 0, 32);
            stream.Read(chnlPolarities, 0, 32);
            // Uses the same remapping as above the other way round: the remapped index selects the
            // file offset and the raw id selects the channel. For example, id 6, if neither LFE1
            // nor LS, maps to 5 and reads its gain at byte 40 and its mute and polarity at byte
            // 20.
            for (Channel.Channels idCode = Channel.Channels.Left; (int)idCode <= 8; idCode++)
            {
                // convert the jsd80 ids to jsd60 ids.
                int nthChnl = (int)idCode;
                int nthChnlReal = nthChnl;
                if ((int)idCode >= 4)
                {
                    nthChnl--;
                }
                if (idCode == Channel.Channels.LFE1)
                {
                    nthChnl++;
                }
                else if (idCode == Channel.Channels.LS)
                {
                    nthChnl--;
                }
                cfg._channels.ElementAt(nthChnlReal).Gain = BitConverter.ToDouble(chnlGains, nthChnl * 8);
                cfg._channels.ElementAt(nthChnlReal).Mute = BitConverter.ToBoolean(chnlMutes, nthChnl * 4);
                cfg._channels.ElementAt(nthChnlReal).Invert = BitConverter.ToBoolean(chnlPolarities, nthChnl * 4);
            }

            // Skips 56 bytes that are not imported, then reads one 32-bit integer delay that both
            // surround-delay pairs receive.
            stream.Seek(56, SeekOrigin.Current);
            byte[] buffer4 = new byte[4];
            stream.Read(buffer4, 0, 4);
            double surroundDelay = BitConverter.ToInt32(buffer4, 0);
            cfg.FormatsCol.SurroundDelayLsRs = surroundDelay;
            cfg.FormatsCol.SurroundDelayBslBsr = surroundDelay;
            
            // Skips another 48 bytes (16 + 4 + 12 + 16) to reach the input trims.
            stream.Seek(16 + 4 + 12 + 16, SeekOrigin.Current);
            // read input trim entries
            byte[] buffer8 = new byte[8];
            byte[] buffer16 = new byte[16];
            stream.Read(buffer8, 0, 8);
            // Format index 5 takes a single double. Format index 6 first gets the mean of the next
            // two doubles, then the first double of the following 16-byte block, which is the
            // value it keeps.
            cfg.FormatsCol[5].InputTrim = BitConverter.ToDouble(buffer8, 0);
            stream.Read(buffer16, 0, 16);
            double trimVal = (BitConverter.ToDouble(buffer16, 0) + BitConverter.ToDouble(buffer16, 8)) / 2.0;
            cfg.FormatsCol[6].InputTrim = trimVal;
            stream.Read(buffer16, 0, 16);
            cfg.FormatsCol[6].InputTrim = BitConverter.ToDouble(buffer16, 0);

            // Only bit 0x80 of the 32-bit input-state word is used. When it is set, the power-on
            // format becomes the first entry of the power-on list; otherwise the constructor's
            // default stays.
            byte[] inputStateBytes = new byte[4];
            stream.Read(inputStateBytes, 0, 4);
            long inputStates = BitConverter.ToInt32(inputStateBytes, 0);
            if ((inputStates & 0x80) == 0x80)
            {
                cfg._powerOnFormat = _powerOnFormats[0];
            }

            // Re-enables device updates on the imported object once every field has been filled.
            cfg.DeferUnitUpdate = false;
            JSDDataSource.Instance.LogSystemMessage("Import of JSD-80 configuration file was successful");
            return cfg;
        }

        /// <summary>
        /// Builds a default config. The path only appears in the log line, and AssignAuditorium is
        /// not called here. Returns null if construction throws, after posting the error to the UI.
        /// </summary>
        public static Config New(string filepath, Auditorium auditorium)
        {
            Config config = null;
            try
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format("Creating default configuration file '{0}'", Path.GetFileName(filepath)));
                config = new Config();
            }
            catch (Exception exc)
            {
                JSDDataSource.Instance.SyncContext.Post(_ => MessageBox.Show(exc.Message, "Config File Problem", MessageBoxButton.OK, MessageBoxImage.Asterisk), null);
            }
            return config;
        }

        /// <summary>
        /// Returns null when the file does not exist or loading throws; a thrown error is logged
        /// and shown through the UI context. The static auditorium slot is set before either path
        /// so the import and the deserialization callback can reach it.
        /// </summary>
        public static Config Load(string filepath, Auditorium auditorium)
        {
            Config config = null;
            try
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configuration from file '{0}'", Path.GetFileName(filepath)));
                if (File.Exists(filepath))
                {
                    using (var stream = new FileStream(filepath, FileMode.Open))
                    {
                        _serializingAuditorium = auditorium;
                        // Status polling is switched off before anything is read.
                        auditorium.Connection.PollStatus = false;
                        // The first 16 bytes, decoded as UTF-16 (eight characters), are compared
                        // with a fixed marker to choose between the binary import and the
                        // serialized format.
                        byte[] magic = new byte[16];
                        stream.Read(magic, 0, 16);
                        if (System.Text.Encoding.Unicode.GetString(magic, 0, 16) == "TORNEVIO")
                        {
                            JSDDataSource.Instance.LogSystemMessage("Importing JSD-80 configuration file");
                            // The stream is left just past the 16 marker bytes, which is where the
                            // import starts reading.
                            config = ImportFromJSD80(stream);
                            stream.Close();
                        }
                        else
                        {
                            // Closed before ConfigFile opens the same path itself.
                            stream.Close();
                            var cf = new ConfigFile(auditorium);
                            config = cf.LoadConfiguration(filepath);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                JSDDataSource.Instance.LogSystemMessage("Failed to load configuration file '" + exc.Message + "'");
                JSDDataSource.Instance.SyncContext.Post(_ => MessageBox.Show(exc.Message, "Config File Problem", MessageBoxButton.OK, MessageBoxImage.Asterisk), null);
            }
            return config;
        }

        /// <summary>
        /// Returns the single format of that type, or null when none or more than one match.
        /// </summary>
        public Format FindFormat(Format.Formats fmt)
        {
            IEnumerable<Format> formats = from f in _formats where f.FormatType == fmt select f;
            if (formats.Count() == 1)
            {
                return formats.First();
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the type is already current. Otherwise it moves both the
        /// FormatSelected flag and the view's current item, which fires Format_CurrentChanged. The
        /// type must belong to exactly one format, and a view with a current item is required.
        /// </summary>
        public void SetCurrentFormat(Format.Formats fmt)
        {
            var oldFormat = _formatsView.CurrentItem as Format;
            if (fmt != oldFormat.FormatType)
            {
                oldFormat.FormatSelected = false;
                var newFormat = FindFormat(fmt);
                newFormat.FormatSelected = true;
                _formatsView.MoveCurrentTo(newFormat);
            }
        }

        /// <summary>
        /// Builds text in the command syntax the device receives: one command per line with CRLF
        /// endings and tab-separated fields, with lines starting with # as headings.
        /// </summary>
        public string ReportConfiguration()
        {
            var report = "# Unit Configuration\r\n";
            report += string.Format("jsd60.sys.headroom\t{0}\r\n", _unitHeadroom.ToString());
            // config_int item 0 carries the channel layout and item 8 the parametric-EQ flag, the
            // same items ExchangeDeviceParams uses.
            report += string.Format("jsd60.sys.config_int\t{0}\t{1}\r\n", 0, _channelConfig.ToChannelConfig());
            report += string.Format("jsd60.sys.config_int\t{0}\t{1}\r\n", 8, _parametricEQ.ToUnitBoolString());
            report += string.Format("jsd60.sys.power_up_input_mode\t{0}\r\n", (int)_powerOnFormat);
            report += "# NTP settings.\r\n";
            // Each dot becomes a tab, so the four octets go out as separate fields.
            report += string.Format("jsd60.sys.ntp\t{0}\r\n", _ntpIpAddress.Replace('.', '\t'));
            report += string.Format("jsd60.sys.snmp.community.write\t{0}\r\n", _snmpCommunityWrite);
            report += string.Format("jsd60.sys.snmp.community.read\t{0}\r\n", _snmpCommunityRead);
            report += string.Format("jsd60.sys.snmp.contact\t{0}\r\n", _snmpContact);
            report += string.Format("jsd60.sys.snmp.description\t{0}\r\n", _snmpDescription);
            report += string.Format("jsd60.sys.snmp.location\t{0}\r\n", _snmpLocation);
            return report;
        }

        /// <summary>
        /// Concatenates the reports of all nine EQs in slot order, active or not.
        /// </summary>
        public string ReportEqsConfiguration()
        {
            var report = "# EQ Configuration.\r\n";
            for (int i = 0; i <= 8; i++)
            {
                var eq = _eqs.GetValue(i) as EQ;
                report += eq.ReportEqConfiguration();
            }
            return report;
        }

        // sends or receives all parameters, depending upon the value of send
        internal void ExchangeDeviceParams(bool send)
        {
            // Each step sends the command name alone to read, or the name, a tab and the local
            // value to write, then blocks on WaitForResponse; replies are parsed only when
            // receiving. Parametric mode, headroom and layout come first because the later EQ and
            // channel steps depend on them.
            _auditorium.ShowStatusMessage(send ? JSDDataSource.Instance.resourceManager.GetString("SendingSystemParameters") : JSDDataSource.Instance.resourceManager.GetString("ReceivingSystemParameters"), Resources.pngConnecting);

            string cmdStr;
            // A unit without parametric EQ is forced into graphic mode locally, and that query is
            // skipped.
            if (!_auditorium.UnitControl.SupportsParametricEQ)
            {
                _parametricEQ = false;
                GraphicEQView = true;
                ParametricEQView = false;
            }
            else
            {
                cmdStr = string.Format("jsd60.sys.config_int\t{0}", 8);
                if (send)
                {
                    cmdStr += "\t" + _parametricEQ.ToUnitBoolString();
                }
                JSDCommand cmd;
                cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse() && !send) GetParametricEQConfigResp(cmd);
            }
            cmdStr = "jsd60.sys.headroom";
            if (send)
            {
                cmdStr += "\t" + _unitHeadroom.ToString();
            }
            JSDCommand hdrm;
            hdrm = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(hdrm);
            if (hdrm.WaitForResponse() && !send) GetHeadroomResp(hdrm);

            cmdStr = string.Format("jsd60.sys.config_int\t{0}", 0);
            if (send)
            {
                cmdStr += "\t" + _channelConfig.ToChannelConfig();
            }
            JSDCommand config;
            config = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(config);
            if (config.WaitForResponse() && !send) GetChanConfigResp(config);

            // The biamp command goes out in both directions with a value derived from the layout.
            // When receiving, the layout is already the device's by this point, and the reply is
            // not parsed.
            if (_channelConfig == ChannelConfiguration.ChConfig5_1Biamp || _channelConfig == ChannelConfiguration.chConfig7_1DSBiamp)
            {
                cmdStr = "jsd60.sys.biamp\t1";
            }
            else
            {
                cmdStr = "jsd60.sys.biamp\t0";
            }
            config = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(config);
            config.WaitForResponse();
            // Refreshes channel activity and names for the layout just exchanged, before the EQ
            // loop below reads Active.
            SetActiveChannels();      

            cmdStr = "jsd60.sys.ntp";
            if (send)
            {
                cmdStr += "\t" + _ntpIpAddress.Replace(".", "\t");
            }
            JSDCommand ntp;
            ntp = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(ntp);
            if (ntp.WaitForResponse() && !send) GetNtpResp(ntp);
            // NtpTimeAvail and SNMP_Avail are constant, but raising them makes bindings query
            // again after the exchange.
            RaisePropertyChanged("NtpTimeAvail");

            cmdStr = "jsd60.sys.snmp.community.write";
            if (send)
            {
                cmdStr += "\t" + _snmpCommunityWrite;
            }
            JSDCommand snmpWrite;
            snmpWrite = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmpWrite);
            if (snmpWrite.WaitForResponse() && !send) GetSNMPCommunityWriteResp(snmpWrite);
            cmdStr = "jsd60.sys.snmp.community.read";
            if (send)
            {
                cmdStr += "\t" + _snmpCommunityRead;
            }
            snmpWrite = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmpWrite);
            if (snmpWrite.WaitForResponse() && !send) GetSNMPCommunityReadResp(snmpWrite);
            cmdStr = "jsd60.sys.snmp.contact";
            if (send)
            {
                cmdStr += "\t" + _snmpContact;
            }
            JSDCommand snmpContact;
            snmpContact = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmpContact);
            if (snmpContact.WaitForResponse() && !send) GetSNMPContactReadResp(snmpContact);
            cmdStr = "jsd60.sys.snmp.description";
            if (send)
            {
                cmdStr += "\t" + _snmpDescription;
            }
            JSDCommand snmpDescription;
            snmpDescription = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmpDescription);
            if (snmpDescription.WaitForResponse() && !send) GetSNMPDescriptionReadResp(snmpDescription);
            cmdStr = "jsd60.sys.snmp.location";
            if (send)
            {
                cmdStr += "\t" + _snmpLocation;
            }
            JSDCommand snmpLocation;
            snmpLocation = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmpLocation);
            if (snmpLocation.WaitForResponse() && !send) GetSNMPLocationReadResp(snmpLocation);
            RaisePropertyChanged("SNMP_Avail");
            


            // if receiving, then also update the format currently in use in the device and ask for the current power-on input format

            if (!send)
            {
                // get current format
                cmdStr = "jsd60.sys.input_mode";
                // Only when receiving, the device's current input mode becomes the current format
                // through SetCurrentFormat.
                var inputMode = new JSDCommand(_auditorium.Connection, cmdStr);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(inputMode);
                if (inputMode.WaitForResponse() && !send) GetInputModeResp(inputMode);
             }

            cmdStr = "jsd60.sys.power_up_input_mode";
            if (send)
            {
                cmdStr += "\t" + ((int)_powerOnFormat).ToString();
            }
            JSDCommand powerOnFormat; 
            powerOnFormat = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(powerOnFormat);
            if (powerOnFormat.WaitForResponse() && !send) GetPowerOnFormatResp(powerOnFormat);
                       
            _auditorium.ShowStatusMessage(send ? JSDDataSource.Instance.resourceManager.GetString("SendingFormatParams") : JSDDataSource.Instance.resourceManager.GetString("ReceivingFormatParams"), Resources.pngConnecting);
            // Formats, channels and crossovers exchange their own parameters through their
            // collections, in that order.
            _formats.ExchangeDeviceParams(send);
            
            _auditorium.ShowStatusMessage(send ? JSDDataSource.Instance.resourceManager.GetString("SendingChannelParams") : JSDDataSource.Instance.resourceManager.GetString("ReceivingChannelParams"), Resources.pngConnecting);
            _channels.ExchangeDeviceParams(send);

            _auditorium.ShowStatusMessage(send ? JSDDataSource.Instance.resourceManager.GetString("SendingCrossoverParams") : JSDDataSource.Instance.resourceManager.GetString("ReceivingCrossoverParams"), Resources.pngConnecting);
            _crossovers.ExchangeDeviceParams(send);
            if (send)
            {
                SetActiveChannels(); // everything has to be sent before we disable any
            }

            _auditorium.ShowStatusMessage(send ? JSDDataSource.Instance.resourceManager.GetString("SendingEQParams") : JSDDataSource.Instance.resourceManager.GetString("ReceivingEQParams"), Resources.pngConnecting);

            // Sending a EQ that is parametric or Graphic
            if (_parametricEQ)
            {
                // Only one EQ set is exchanged, chosen by the mode read or kept earlier in this
                // method.
                _peqs.ExchangeDeviceParams(send);
            }
            else
            {
                for (int i = 0; i <= 8; i++)
                {


                    // Graphic EQs of inactive channels are skipped in both directions; BandsEnable
                    // runs after each exchanged EQ.
                    if (ChannelsCol[i].Active == true)
                    {
                      
                        var eq = _eqs.GetValue(i) as EQ;
                        eq.ExchangeDeviceParams(send);
                        eq.BandsEnable();
                    }
                }
            }

            if (_auditorium.UnitControl.OutputBoard == UnitControl.OutputBoards.BLUlink)
            {
                _auditorium.ShowStatusMessage(send ? JSDDataSource.Instance.resourceManager.GetString("SendingBLUlinkParams") : JSDDataSource.Instance.resourceManager.GetString("ReceivingBLUlinkParams"), Resources.pngConnecting);
                // Exchanged only when UnitControl reports that output board.
                _bluLink.ExchangeDeviceParams(send);
            }

            _auditorium.ShowStatusMessage(send ? JSDDataSource.Instance.resourceManager.GetString("SendingProfileParams") : JSDDataSource.Instance.resourceManager.GetString("ReceivingProfileParams"), Resources.pngConnecting);
            // Theater and network info go last.
            _theaterInfo.ExchangeDeviceParams(send);
            _networkInfo.ExchangeDeviceParams(send);
        }

        /// <summary>
        /// Re-reads only the parts whose bits are set in the delta mask. A timeout on the headroom,
        /// layout or input-mode query returns at once, so every later section, including the
        /// collection updates, is skipped for this call.
        /// </summary>
        internal void UpdateDelta(long delta)
        {
            JSDCommand cmd;

            if ((delta & (long)Connection.DeltaFlags.Headroom) != 0)
            {
                // headroom
                cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.headroom");
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())
                {
                    return;
                }
                GetHeadroomResp(cmd);
            }

            // The bit valued 64 marks a layout change. Active channels, format mixing and
            // bar-graph outputs all follow the layout, so each is refreshed once it has been read.
            if ((delta & 64L) != 0)
            {
                // channel configuration
                cmd = new JSDCommand(_auditorium.Connection, string.Format("jsd60.sys.config_int\t{0}", 0));
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())
                {
                    return;
                }
                GetChanConfigResp(cmd);
                SetActiveChannels();
                _formats.UpdateDeltaChannelMix(); // because mixing options change with channel configuration
                _barLableDisplay.SetBarGraphDisplay(_channelConfig);
                _auditorium.UnitControl.SetBarGraphOuputs(_channelConfig);
            }

            if ((delta & (long)Connection.DeltaFlags.InputMode) != 0)
            {
                // current input mode
                cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.input_mode");
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())
                {
                    return;
                }
                GetInputModeResp(cmd);
            }

            // Each collection and each EQ tests its own bits in the same mask.
            _formats.UpdateDelta(delta); // updates device parameters associated with formats
            _channels.UpdateDelta(delta);  // updates device parameters associated with channels
            foreach(EQ eq in _eqs)
            {
                eq.UpdateDelta(delta);
            }
            _crossovers.UpdateDelta(delta); // updates device parameters associated with crossovers.

            if ((delta & (long)Connection.DeltaFlags.BLUlink) != 0)
            {
                _bluLink.UpdateDelta();
            }
        }

        /// <summary>
        /// Accepted replies are 0, -300, -600, -900 and -1200. Anything else is logged but still
        /// applied, and a failed parse leaves _unitHeadroom at 0 (TryParse's out value), which is
        /// converted like any other value.
        /// </summary>
        private void GetHeadroomResp(JSDCommand cmd)
        {
            if (!Int64.TryParse(cmd.Result[0].Trim(), out _unitHeadroom) ||
                ((_unitHeadroom != 0) && (_unitHeadroom != -300) && (_unitHeadroom != -600) &&
                (_unitHeadroom != -900) && (_unitHeadroom != -1200)))
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
            }
            _headroom = _unitHeadroom.FromUnitLong();
            RaisePropertyChanged("Headroom");
            RaisePropertyChanged("HeadroomBtnText");
        }

        /// <summary>
        /// An empty reply is only logged. INVALID is replaced by ChConfig5_1, which is also written
        /// back to the device and awaited. The field, label and bar graph change only when the
        /// result differs, and active channels are left for the caller's SetActiveChannels.
        /// </summary>
        private void GetChanConfigResp(JSDCommand cmd)
        {
            if (cmd.Result.Count > 0)
            {
                var chCfgTmp = cmd.Result[0].Trim().FromChannelConfig(cmd);

                if (chCfgTmp == ChannelConfiguration.INVALID)
                {
                    chCfgTmp = ChannelConfiguration.ChConfig5_1;

                    JSDCommand ccfg;
                    var strChnlCfg = string.Format("jsd60.sys.config_int\t{0}\t{1}", 0, chCfgTmp.ToChannelConfig());
                    ccfg = new JSDCommand(_auditorium.Connection, strChnlCfg);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(ccfg);
                    ccfg.WaitForResponse();
                }

                if (_channelConfig != chCfgTmp)
                {
                    _channelConfig = chCfgTmp;
                    ChnlConfigBtnText = chnlConfigBtnText[(int)_channelConfig];
                    RaisePropertyChanged("ChannelConfig");
                    RaisePropertyChanged("ChnlConfigBtnText");
                    _barLableDisplay.SetBarGraphDisplay(_channelConfig);
                    _auditorium.UnitControl.SetBarGraphOuputs(_channelConfig);
                }
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd('\r')));
            }
        }

        /// <summary>
        /// Applies the device's EQ mode locally. Parametric mode clears the graphic bands and
        /// restores PEQ bands; graphic mode gives the PEQs their graphic band settings. Nothing is
        /// sent back, and an empty reply changes nothing.
        /// </summary>
        private void GetParametricEQConfigResp(JSDCommand cmd)
        {
            if (cmd.Result.Count > 0)
            {
                _parametricEQ = cmd.Result[0].Trim().FromUnitBoolString();
                if (_parametricEQ)
                {
                    GraphicEQView = false;
                    ParametricEQView = true;
                    ClearGraphicEqBands();
                    _peqs.RestoreBandSettings();
                }
                else
                {
                    GraphicEQView = true;
                    ParametricEQView = false;
                    _peqs.SetGraphicBandSettings();
                }
                _auditorium.UnitControl.SetAutoEqEnable();
            }
        }

        /// <summary>
        /// Valid replies are 0 to 142. Values up to 5 map straight to a format and anything higher
        /// to LastSelected; for example, 3 gives format 3 and 7 gives LastSelected. Invalid replies
        /// are logged but still applied, an unparsable one as 0.
        /// </summary>
        private void GetPowerOnFormatResp(JSDCommand cmd)
        {
            int inputFormat;
            if (!int.TryParse(cmd.Result[0].Trim(), out inputFormat) ||
                ((inputFormat < 0) || (inputFormat > 142)))
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
            }
            if (inputFormat <= 5)
            {
                _powerOnFormat = (Format.Formats)inputFormat;
            }
            else
            {
                _powerOnFormat = Format.Formats.LastSelected;
            }
            RaisePropertyChanged("PowerOnFormat");
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a reply is rejected when it fails to parse, or when
        /// it lies outside 0..13 and is not 128; for example, 13 and 128 pass and 14 fails. A
        /// rejected reply is logged and the current format stays.
        /// </summary>
        private void GetInputModeResp(JSDCommand cmd)
        {
            long inputFormat;
            if (!Int64.TryParse(cmd.Result[0].Trim(), out inputFormat) ||
                ((inputFormat < 0) || (inputFormat > 13)) && (inputFormat != 128))
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                return;
            }
            SetCurrentFormat((Format.Formats)inputFormat);
        }

        // starts a thread that backs up the unit configuration to the SD card
        public void BackupToSDCard()
        {
            // The synchronization objects are created on first use and reused for later backups.
            if (_backupMutex == null)
            {
                _backupMutex = new Mutex();
            }
            if (_backupStart == null)
            {
                _backupStart = new AutoResetEvent(false);
            }
            if (_backupComplete == null)
            {
                _backupComplete = new AutoResetEvent(false);
            }
            // A running backup holds the mutex, so a wait of 100 ms that fails leads to the
            // exception below.
            if (_backupMutex.WaitOne(100))
            {
                // ensure the mutex is successfully acquired
                _backupComplete.Reset();
                // This thread keeps the mutex until the worker signals _backupStart and then
                // releases it. The worker is by then waiting on the mutex and holds it for the
                // whole device exchange, so the mutex stays held, apart from the hand-off itself,
                // until the backup ends.
                var savingThread = new Thread(doBackupToSDCard) { Name = "Backup To SD Card" };
                savingThread.Start();
                _backupStart.WaitOne();
                _backupMutex.ReleaseMutex();
            }
            else
            {
                throw new JSDIOException(JSDDataSource.Instance.resourceManager.GetString("OperationAlreadyInProgress"));
            }
        }

        /// <summary>
        /// Blocks until the worker signals completion, waking every 2000 ms only to wait again.
        /// _backupComplete is created by BackupToSDCard, so this must follow it; as an
        /// AutoResetEvent, one signal releases one waiter.
        /// </summary>
        public void BackupWaitToComplete()
        {
            while (!_backupComplete.WaitOne(_saveSettingsTimeout)) ;
        }

        /// <summary>
        /// Worker body: it signals start, takes the mutex, stops status polling and waits 800 ms
        /// before sending the SD save command with read retries. Every outcome is logged and shown,
        /// and both the reply and timeout branches end by releasing the mutex, resuming polling and
        /// signalling completion.
        /// </summary>
        private void doBackupToSDCard()
        {
            _backupStart.Set();
            _backupMutex.WaitOne();
            _auditorium.Connection.PollStatus = false;
            JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("BackingUpToSDCard"));
            _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("BackingUpToSDCard"), Resources.savemmc, _saveSettingsTimeout);
            Thread.Sleep(800);
            var cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.save_config_sd");
            cmd.ShouldRetryRead = true;
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                int status;
                // Status codes 0..3 are known, and each is handled in the switch. A value that
                // fails to parse or is out of range is logged and shown, and then takes the
                // switch's default.
                if (!int.TryParse(cmd.Result[0], out status) ||
                    (status < 0) || (status > 3))
                {
                    // -1 matches no case, so control reaches the switch's default after the
                    // messages above.
                    status = -1;
                    JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ParseResultFailed"), cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                    JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ResponseTime"), cmd.Time));
                    _auditorium.ShowStatusMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ParseResultFailed"), cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')), Resources.cancel, _auditorium.MessageDisplayTime);
                }
                switch (status)
                {
                    case 0: // Backup successful.
                        JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationSuccess"));
                        JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ResponseTime"), cmd.Time));
                        _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationSuccess"), Resources.savemmc, _auditorium.MessageDisplayTime);
                        break;
                    case 1: // No SD Card present.
                        JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationFailedNoCard"));
                        _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationFailedNoCard"), Resources.cancel, _auditorium.MessageDisplayTime);
                        break;
                    case 2: // SD Card was write protected.
                        JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationFailedWriteProtected"));
                        _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationFailedWriteProtected"),Resources.cancel, _auditorium.MessageDisplayTime);
                        break;
                    case 3: // SD Card is improperly formatted.
                        JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationFailedFormat"));
                        _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationFailedFormat"), Resources.cancel, _auditorium.MessageDisplayTime);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationFailedTimeout"));
                _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("BackupOperationFailedTimeout"), Resources.cancel, _auditorium.MessageDisplayTime);
            }
            _backupMutex.ReleaseMutex();
            _auditorium.Connection.PollStatus = true;
            _backupComplete.Set();
        }

        // commits all device settings to device flash so that they're saved between power cycles
        public void SaveUnitSettings(bool disconnect, bool savingSDandFlashMsg)
        {
            // Returns at once: the command is dispatched and its reply handled in
            // saveSettings_ResponseReceived. Bypass is turned off, polling stopped and the read
            // timeout raised to 2000 ms first; the handler restores the timeout.
            _auditorium.UnitControl.Bypass = false;
            _auditorium.Connection.PollStatus = false;
            _auditorium.Connection.SetReadTimeout(_saveSettingsTimeout);
            var cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.save_config");
            cmd.ShouldRetryRead = true;
            _disconnectAfterSaving = disconnect;
            _savingSDandFlashMsg = savingSDandFlashMsg;
            // The handler is attached before dispatch, so the reply cannot arrive before anything
            // listens for it.
            cmd.ResponseReceived += saveSettings_ResponseReceived;
            if (savingSDandFlashMsg == true)
            {
                JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlashandSD"));
                // The message stays for 6000 ms, three times the timeout.
                _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlashandSD"),Resources.FlashMemory, _saveSettingsTimeout * 3);
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlash"));
            _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlash"), Resources.FlashMemory, _saveSettingsTimeout * 3);
            }
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
        }

        /// <summary>
        /// A reply above zero counts as success, and for the flash-only message it is the byte
        /// count shown. Zero, a negative value or unparsable text counts as failure, since TryParse
        /// leaves 0. Polling resumes unless a disconnect was requested and carried out.
        /// </summary>
        private void saveSettings_ResponseReceived(object sender, EventArgs e)
        {
            int bytesSaved = 0;
            _auditorium.Connection.RestoreReadTimeout();
            var cmd = sender as JSDCommand;
            int.TryParse(cmd.Result[0].Trim(), out bytesSaved);
            if (bytesSaved > 0)
            {
                if (_savingSDandFlashMsg)
                {
                    JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlashandSDSuccess"));
                    _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlashandSDSuccess"), Resources.FlashMemory, _auditorium.MessageDisplayTime);
                }
                else
                {
                    JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlashSuccess"), bytesSaved));
                    _auditorium.ShowStatusMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlashSuccess"), bytesSaved), Resources.FlashMemory, _auditorium.MessageDisplayTime);
                }
                JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ResponseTime"), cmd.Time));
                if (_disconnectAfterSaving)
                {
                    // A disconnect happens only after a successful save.
                    _auditorium.Connection.Disconnect();
                    // forces commands to be re-evaluated to see if they can run now.
                    JSDDataSource.Instance.SyncContext.Post(_ => CommandManager.InvalidateRequerySuggested(), null);
                }
            }
            else
            {
                if (_savingSDandFlashMsg)
                {
                    JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlashandSDFailed"));
                }
                else
                {
                    JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("SavingParametersToFlashFailed"));
                }
                JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ResponseTime"), cmd.Time));
                // After a failure the disconnect flag is cleared, so the check below also resumes
                // polling.
                _auditorium.Connection.PollStatus = true;
                _disconnectAfterSaving = false;
            }
            if (!_disconnectAfterSaving)
            {
                _auditorium.Connection.PollStatus = true;
            }
        }

        /// <summary>
        /// Clears the band settings of all nine graphic EQs.
        /// </summary>
        private void ClearGraphicEqBands()
        {
            for (int i = 0; i <= 8; i++)
            {
                var eq = _eqs.GetValue(i) as EQ;
                eq.ClearBandSettings();
            }
        }

        /// <summary>
        /// Restores the band settings of all nine graphic EQs, as done when leaving parametric
        /// mode.
        /// </summary>
        public void RestoreGraphicEqBands()
        {
            for (int i = 0; i <= 8; i++)
            {
                var eq = _eqs.GetValue(i) as EQ;
                eq.RestoreBandSettings();
            }
        }

        /// <summary>
        /// Flattens the selected channel's curve in whichever EQ mode is active.
        /// </summary>
        public void FlattenSelectedEQ()
        {
            if (_parametricEQ)
            {
                SelectedPEQ.FlattenBandSettings();
            }
            else
            {
                SelectedEQ.ApplyPattern(EQ.EQPattern.PatternFlat);
            }
        }
        #region Properties

        /// <summary>
        /// Setters read this flag through _auditorium.Config, so it takes effect only on the config
        /// the auditorium currently holds.
        /// </summary>
        public bool DeferUnitUpdate
        {
            get
            {
                return _deferUnitUpdate;
            }
            set
            {
                if (value != _deferUnitUpdate)
                { 
                    _deferUnitUpdate = value;
                }
            }
        }
        
        /// <summary>
        /// Values above 5 collapse to LastSelected; for example, 9 is stored as LastSelected. The
        /// notification is raised on every change, and the command is sent without waiting, only
        /// when not deferred and connected.
        /// </summary>
        public Format.Formats PowerOnFormat
        {
            get
            {
                return _powerOnFormat;
            }
            set
            {
                if (value != _powerOnFormat)
                {
                    if ((int)value <= 5)
                    {
                        _powerOnFormat = value;
                    }
                    else
                    {
                        _powerOnFormat = Format.Formats.LastSelected;
                    }
                    RaisePropertyChanged("PowerOnFormat");
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        var strCmd = "jsd60.sys.power_up_input_mode\t" + (int)_powerOnFormat;
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, strCmd));
                    }
                }
            }
        }
        
        /// <summary>
        /// The shared static list built by the static constructor.
        /// </summary>
        public ObservableCollection<Format.Formats> PowerOnFormats { get { return _powerOnFormats; } }
        public TheaterInfo TheaterInfo { get { return _theaterInfo; } }
        public NetworkInfo NetworkInfo { get { return _networkInfo; } }
        /// <summary>
        /// Formats and Channels expose the selection views and stay null until AssignAuditorium
        /// runs; FormatsCol and ChannelsCol expose the collections themselves.
        /// </summary>
        public ListCollectionView Formats { get { return _formatsView; } }
        public FormatCollection FormatsCol { get { return _formats; } }
        public ListCollectionView Channels { get { return _channelView; } }
        public ChannelCollection ChannelsCol { get { return _channels; } }

        /// <summary>
        /// Looks up the current item of the shared default view and returns the channel at that
        /// id's index. Reading it raises notifications: SelectedPEQ every time, and the three
        /// GetLFECrossover... properties when the id is 3 or 4.
        /// </summary>
        public Channel SelectedChannel
        {
            get
            {
                var selectedChnl = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                int nChnl = (int)(selectedChnl.CurrentItem as Channel).ChannelId;
                if ((nChnl == 3) || (nChnl == 4))
                {
                    RaisePropertyChanged("GetLFECrossoverLowBand");
                    RaisePropertyChanged("GetLFECrossoverMidBand");
                    RaisePropertyChanged("GetLFECrossoverHighBand");
                }
                RaisePropertyChanged("SelectedPEQ");
                return _channels[nChnl];
            }
        }

        public CrossoverCollection CrossoverCol { get { return _crossovers; } }

        /// <summary>
        /// Same lookup into _crossovers; reading it raises SelectedChannelCrossoverAvailable.
        /// </summary>
        public Crossover SelectedCrossover
        {
            get
            {
                var selectedXover = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                int nChnl = (int)(selectedXover.CurrentItem as Channel).ChannelId;
                RaisePropertyChanged("SelectedChannelCrossoverAvailable");
                return _crossovers[nChnl];
            }
        }

        /// <summary>
        /// Reads the flag straight from the view's current channel.
        /// </summary>
        public bool SelectedChannelCrossoverAvailable
        {
            get
            {
                var selectedXover = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                return (selectedXover.CurrentItem as Channel).ChannelXoverAvail;
            }
        }

        /// <summary>
        /// Indexes the crossover list by channel id, relying on the constructor's id order.
        /// </summary>
        public Crossover GetChannelCrossover(Channel.Channels channel)
        {
            return _crossovers[(int)channel];
        }

        /// <summary>
        /// Each of the three GetLFECrossover... properties returns one band of the crossover that
        /// belongs to the view's current channel.
        /// </summary>
        public CrossoverBand GetLFECrossoverLowBand
        {
            get
            {
                var selectedXover = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                int nChnl = (int)(selectedXover.CurrentItem as Channel).ChannelId;
                return _crossovers[nChnl].BandCol[(int)Crossover.Bands.Low];
            }
        }

        public CrossoverBand GetLFECrossoverMidBand
        {
            get
            {
                var selectedXover = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                int nChnl = (int)(selectedXover.CurrentItem as Channel).ChannelId;
                return _crossovers[nChnl].BandCol[(int)Crossover.Bands.Mid];
            }
        }

        public CrossoverBand GetLFECrossoverHighBand
        {
            get
            {
                var selectedXover = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                int nChnl = (int)(selectedXover.CurrentItem as Channel).ChannelId;
                return _crossovers[nChnl].BandCol[(int)Crossover.Bands.High];
            }
        }
        
        /// <summary>
        /// The live array is returned, so callers reach the same EQ objects this class uses.
        /// </summary>
        public Array EQs
        {
            get { return _eqs; }
        }

        /// <summary>
        /// Picks the EQ slot of the view's current channel; Format_CurrentChanged and
        /// Channel_CurrentChanged re-raise it.
        /// </summary>
        public EQ SelectedEQ
        {
            get
            {
                var selectedEQ = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                int nChnl = (int)(selectedEQ.CurrentItem as Channel).ChannelId;
                return _eqs.GetValue(nChnl) as EQ;
            }
        }

        /// <summary>
        /// Returns null when the slot does not hold an EQ.
        /// </summary>
        public EQ GetEQ(int chnl)
        {
            return _eqs.GetValue(chnl) as EQ;
        }
     
        /// <summary>
        /// The view flags are set on every write. The band swap, auto-EQ update and device command
        /// happen only when the mode changes: switching to parametric clears graphic bands and
        /// restores PEQ bands, and switching back restores graphic bands and gives the PEQs their
        /// graphic settings.
        /// </summary>
        public bool ParametricEQ
        {
            get
            {
                return _parametricEQ;
            }
            set
            {
                var oldParametricSetting = _parametricEQ;
                _parametricEQ = value;
                if (_parametricEQ)
                {
                    GraphicEQView = false;
                    ParametricEQView = true;
                }
                else
                {
                    GraphicEQView = true;
                    ParametricEQView = false;
                }

                if (oldParametricSetting != value)
                {
                    if (value == true)
                    {
                        ClearGraphicEqBands();
                        _peqs.RestoreBandSettings();
                    }
                    else
                    {
                        RestoreGraphicEqBands();
                        _peqs.SetGraphicBandSettings();
                    }
                    _auditorium.UnitControl.SetAutoEqEnable();

                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        // config_int item 8 with the flag in unit form, sent without waiting for a
                        // reply.
                        var strCmd = string.Format("jsd60.sys.config_int\t{0}\t{1}", 8, _parametricEQ.ToUnitBoolString());
                        JSDCommand cmd;
                        cmd = new JSDCommand(_auditorium.Connection, strCmd);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the notification on every write, even when the value is unchanged.
        /// </summary>
        public bool? GraphicEQView
        {
            get
            {
                return _GraphicEQView;
            }
            set
            {
                _GraphicEQView = value;
                RaisePropertyChanged("GraphicEQView");
            }
        }

        public bool? ParametricEQView
        {
            get
            {
                return _ParametricEQView;
            }
            set
            {
                _ParametricEQView = value;
                RaisePropertyChanged("ParametricEQView");
            }
        }

        public PEQCollection PEQs { get { return _peqs; } }

        /// <summary>
        /// Picks the PEQ at the view's current channel id.
        /// </summary>
        public PEQ SelectedPEQ
        {
            get
            {
                var selectedPEQ = CollectionViewSource.GetDefaultView(_channels) as ListCollectionView;
                int nChnl = (int)(selectedPEQ.CurrentItem as Channel).ChannelId;
                return _peqs[nChnl];
            }
        }

        public BLUlink BluLink { get { return _bluLink; } }

        /// <summary>
        /// The comparison is exact double equality. A change refreshes both bindings, recomputes
        /// _unitHeadroom and sends it unless updates are deferred or the connection is down.
        /// </summary>
        public double Headroom
        {
            get
            {
                return _headroom;
            }
            set
            {
                if (value != _headroom)
                {
                    _headroom = value;
                    RaisePropertyChanged("Headroom");
                    RaisePropertyChanged("HeadroomBtnText");
                    _unitHeadroom = _headroom.ToUnitLong();
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, "jsd60.sys.headroom\t" + _unitHeadroom.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the negated sum of -20 and the headroom: for -6 it computes -20 + -6 = -26 and
        /// returns "26 dB", and for 0 it returns "20 dB".
        /// </summary>
        public string HeadroomBtnText
        {
            get
            {
                double level = -20.0;
                level = level + _headroom;
                level = level * -1;
                return level.ToString() + " dB";
            }
        }

        /// <summary>
        /// A change always raises notifications and runs SetActiveChannels. The layout, biamp,
        /// fader-disable, bar-graph and format-mixing updates happen only when connected and not
        /// deferred. Biamp is 1 for ChConfig5_1Biamp and chConfig7_1DSBiamp and 0 otherwise, as in
        /// ExchangeDeviceParams.
        /// </summary>
        public ChannelConfiguration ChannelConfig
        {
            get
            {
                return _channelConfig;
            }
            set
            {
                if (value != _channelConfig)
                {
                    _channelConfig = value;
                    RaisePropertyChanged("ChannelConfig");
                    RaisePropertyChanged("ChnlConfigBtnText");
                    SetActiveChannels();
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        var strCmd = string.Format("jsd60.sys.config_int\t{0}\t{1}", 0, _channelConfig.ToChannelConfig());
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, strCmd));
                        strCmd = "jsd60.sys.biamp\t";
                        if (_channelConfig == ChannelConfiguration.ChConfig5_1Biamp || _channelConfig == ChannelConfiguration.chConfig7_1DSBiamp)
                        {
                            strCmd += "1";
                        }
                        else
                        {
                            strCmd += "0";
                        }
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, strCmd));
                        MainFaderActiveChannels();
                        _barLableDisplay.SetBarGraphDisplay(_channelConfig);
                        _auditorium.UnitControl.SetBarGraphOuputs(_channelConfig);
                        _formats.NotiyChannelConfigurationChange(); // because mixing options change with channel configuration
                    }
                }
            }
        }

        /// <summary>
        /// SetActiveChannels and GetChanConfigResp write this from chnlConfigBtnText.
        /// </summary>
        public string ChnlConfigBtnText
        {
            get
            {
                return _chnlConfigBtnText;
            }
            set
            {
                if (value != _chnlConfigBtnText)
                {
                    _chnlConfigBtnText = value;
                    RaisePropertyChanged("ChnlConfigBtnText");
                }
            }
        }

        /// <summary>
        /// Sends one of two fixed fader-disable values, chosen only by whether the layout is
        /// drive-in. It does not wait for a reply and does not check the connection.
        /// </summary>
        public void MainFaderActiveChannels()
        {
            var strCmd = "jsd60.sys.fader_disable\t";

            if (_channelConfig == ChannelConfiguration.chConfigDriveIn)
            {
                strCmd += "851";
            }
            else
            {
                strCmd += "768";
            }

            var fdrcmd = new JSDCommand(_auditorium.Connection, strCmd);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(fdrcmd);
        }

        /// <summary>
        /// Only Save clears it here.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                if (value != _isDirty)
                {
                    _isDirty = value;
                }
            }
        }

        /// <summary>
        /// Four or more reply fields are joined with dots as the octets, and NTP is marked enabled;
        /// fewer fields mark it disabled. Because NtpEnable's setter sends a command when the value
        /// changes, this can trigger a blocking NTP write.
        /// </summary>
        private void GetNtpResp(JSDCommand cmd)
        {
            if (cmd.Result.Count >= 4) // all octets returned in response?
            {
                _ntpIpAddress = cmd.Result[0] + '.';
                _ntpIpAddress = _ntpIpAddress + cmd.Result[1] + '.';
                _ntpIpAddress = _ntpIpAddress + cmd.Result[2] + '.';
                _ntpIpAddress = _ntpIpAddress + cmd.Result[3];
                RaisePropertyChanged("NtpIpAddress");
                NtpEnable = true;
            }
            else
            {
                NtpEnable = false;
            }
        }

        public string NtpIpAddress
        {
            get
            {
                return _ntpIpAddress;
            }
            set
            {
                if (_ntpIpAddress != value)
                {
                    _ntpIpAddress = value;
                    RaisePropertyChanged("NtpIpAddress");
                }
            }
        }

        /// <summary>
        /// Only a change does anything. Disabling sends an all-zero address but keeps
        /// _ntpIpAddress, so enabling again resends the stored address; both paths wait for the
        /// reply.
        /// </summary>
        public bool NtpEnable
        {
            get
            {
                return _ntpEnable;
            }
            set
            {
                if (_ntpEnable != value)
                {
                    if (value == false)
                    {
                        // clear NTP address
                        SetNtpAddressCommand("0.0.0.0");
                    }
                    else
                    {
                        // reset NTP address
                        SetNtpAddressCommand(_ntpIpAddress);
                    }
                    _ntpEnable = value;
                    RaisePropertyChanged("NtpEnable");
                }
            }
        }
       
        /// <summary>
        /// Resends the stored address as it is.
        /// </summary>
        public void SetNtpAddress()
        {   
            SetNtpAddressCommand(_ntpIpAddress);
        }

        /// <summary>
        /// Does nothing when disconnected and does not consult DeferUnitUpdate. It blocks on the
        /// reply; a timeout is logged, and any exception is logged as an unrecognized command and
        /// not rethrown.
        /// </summary>
        public void SetNtpAddressCommand(string ipAddress)
        {
            if (_auditorium.Connection.Connected)
            {
                var strCmd = "jsd60.sys.ntp\t" + ipAddress.Replace('.', '\t');
                try
                {
                    JSDCommand cmd;
                    cmd = new JSDCommand(_auditorium.Connection, strCmd);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    if (!cmd.WaitForResponse())
                    {
                        JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("CommandResponseTimeout"), cmd.ToCommandString().TrimEnd('\r')));
                    }
                }
                catch
                {
                    JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("CommandNotRecognized"), "jsd60.sys.ntp"));
                }
            }
        }
        #endregion

        /// <summary>
        /// Always true; raised after an exchange only so bindings query it again.
        /// </summary>
        public bool NtpTimeAvail
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Stores the first field as received, without trimming or length limit; an empty reply is
        /// only logged.
        /// </summary>
        private void GetSNMPCommunityWriteResp(JSDCommand cmd)
        {
            if (cmd.Result.Count != 0)
            {
                _snmpCommunityWrite = cmd.Result[0];
                RaisePropertyChanged("SNMP_CommunityWrite");
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd('\r')));
            }
        }

        /// <summary>
        /// Same handling as the write community: first field, untrimmed, with an empty reply only
        /// logged.
        /// </summary>
        private void GetSNMPCommunityReadResp(JSDCommand cmd)
        {
            if (cmd.Result.Count != 0)
            {
                _snmpCommunityRead = cmd.Result[0];
                RaisePropertyChanged("SNMP_CommunityRead");
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd('\r')));
            }
        }

        /// <summary>
        /// Input longer than 39 characters keeps its first 39, so a 45-character string loses its
        /// last six; shorter input passes through NotNullEmpty. The device command goes out before
        /// the notification, without waiting.
        /// </summary>
        public string SNMP_CommunityWrite
        {
            get { return _snmpCommunityWrite; }
            set
            {
                if (value != _snmpCommunityWrite)
                {
                    _snmpCommunityWrite = (value.Length > Const.MaxCommunityWrite) ? value.Remove(Const.MaxCommunityRead) : value.NotNullEmpty();
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string strCmd = "jsd60.sys.snmp.community.write\t" + _snmpCommunityWrite;
                        JSDCommand snmp_write;
                        snmp_write = new JSDCommand(_auditorium.Connection, strCmd);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmp_write);
                    }
                    RaisePropertyChanged("SNMP_CommunityWrite");
                }
            }
        }

        /// <summary>
        /// Same limit as the write community. This setter raises its notification before the device
        /// command rather than after.
        /// </summary>
        public string SNMP_CommunityRead
        {
            get { return _snmpCommunityRead; }
            set
            {
                if (value != _snmpCommunityRead)
                {
                    _snmpCommunityRead = (value.Length > Const.MaxCommunityRead) ? value.Remove(Const.MaxCommunityRead) : value.NotNullEmpty();
                    RaisePropertyChanged("SNMP_CommunityRead");
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string strCmd = "jsd60.sys.snmp.community.read\t" + _snmpCommunityRead;
                        JSDCommand snmp_read;
                        snmp_read = new JSDCommand(_auditorium.Connection, strCmd);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmp_read);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the community strings, the reply is trimmed and passed through NotNullEmpty.
        /// </summary>
        private void GetSNMPContactReadResp(JSDCommand cmd)
        {
            if (cmd.Result.Count != 0)
            {
                _snmpContact = cmd.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("SNMP_Contact");
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd('\r')));
            }
        }

        /// <summary>
        /// Cut to 39 characters like the other SNMP strings; sent without waiting, then notified.
        /// </summary>
        public string SNMP_Contact
        {
            get { return _snmpContact; }
            set
            {
                if (value != _snmpContact)
                {
                    _snmpContact = (value.Length > Const.MaxContact) ? value.Remove(Const.MaxContact) : value.NotNullEmpty();
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string strCmd = "jsd60.sys.snmp.contact\t" + _snmpContact;
                        JSDCommand snmp_contact;
                        snmp_contact = new JSDCommand(_auditorium.Connection, strCmd);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmp_contact);
                    }
                    RaisePropertyChanged("SNMP_Contact");
                }
            }
        }

        /// <summary>
        /// Trimmed and passed through NotNullEmpty, as for the contact.
        /// </summary>
        private void GetSNMPDescriptionReadResp(JSDCommand cmd)
        {
            if (cmd.Result.Count != 0)
            {
                _snmpDescription = cmd.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("SNMP_Description");
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd('\r')));
            }
        }

        /// <summary>
        /// Cut to 39 characters; sent without waiting, then notified.
        /// </summary>
        public string SNMP_Description
        {
            get { return _snmpDescription; }
            set
            {
                if (value != _snmpDescription)
                {
                    _snmpDescription = (value.Length > Const.MaxDescription) ? value.Remove(Const.MaxDescription) : value.NotNullEmpty();
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string strCmd = "jsd60.sys.snmp.description\t" + _snmpDescription;
                        JSDCommand snmp_description;
                        snmp_description = new JSDCommand(_auditorium.Connection, strCmd);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmp_description);
                    }
                    RaisePropertyChanged("SNMP_Description");
                }
            }
        }

        /// <summary>
        /// Trimmed and passed through NotNullEmpty, as for the contact.
        /// </summary>
        private void GetSNMPLocationReadResp(JSDCommand cmd)
        {
            if (cmd.Result.Count != 0)
            {
                _snmpLocation = cmd.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("SNMP_Location");
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd('\r')));
            }
        }

        /// <summary>
        /// Cut to 39 characters; sent without waiting, then notified.
        /// </summary>
        public string SNMP_Location
        {
            get { return _snmpLocation; }
            set
            {
                if (value != _snmpLocation)
                {

                    _snmpLocation = (value.Length > Const.MaxLocation) ? value.Remove(Const.MaxLocation) : value.NotNullEmpty();
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string strCmd = "jsd60.sys.snmp.location\t" + _snmpLocation;
                        JSDCommand snmp_location;
                        snmp_location = new JSDCommand(_auditorium.Connection, strCmd);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(snmp_location);
                    }
                    RaisePropertyChanged("SNMP_Location");
                }
            }
        }

        /// <summary>
        /// Always true; raised after an exchange only so bindings query it again.
        /// </summary>
        public bool SNMP_Avail
        {
            get { return true; }
        }

        /// <summary>
        /// Derives from _channelConfig which of the nine channels are active, their names, the
        /// surround availability flags and the crossover mode, then copies the matching label.
        /// Drive-in turns off indices 2, 3, 4 and 8, keeps 7 on, and leaves the crossover mode as
        /// it is.
        /// </summary>
        private void SetActiveChannels()
        {
            if (_channelConfig == ChannelConfiguration.chConfigDriveIn)
            {
                ChannelsCol[2].Active = false;
                ChannelsCol[3].Active = false;
                ChannelsCol[4].Active = false;
                ChannelsCol[7].Active = true;
                ChannelsCol[8].Active = false;
                // Channel name changes
                ChannelsCol[0].Name = Resources.ChannelNameLeftTransmit;
                ChannelsCol[1].Name = Resources.ChannelNameRightTransmit;
                ChannelsCol[5].Name = Resources.ChannelNameField;
                ChannelsCol[6].Name = Resources.ChannelNameSnackBar;
                ChannelsCol[7].Name = Resources.ChannelNameMonitor;
                SurroundDelayAvail = false;
                BackSurroundsChannelsAvail = false;
            }
            else
            {
                // Reset back to default
                ChannelsCol[2].Active = true;
                ChannelsCol[3].Active = true;
                ChannelsCol[7].Active = true;
                ChannelsCol[8].Active = true;
                ChannelsCol[0].Name = Resources.ChannelNameLeft;
                ChannelsCol[1].Name = Resources.ChannelNameRight;
                ChannelsCol[5].Name = Resources.ChannelNameLS;
                ChannelsCol[6].Name = Resources.ChannelNameRS;
                ChannelsCol[7].Name = Resources.ChannelNameEX1;
                // Index 4 follows UnitControl's LFE2 support. With no auditorium, as during
                // construction, it stays active.
                if (_auditorium == null)
                {
                    ChannelsCol[4].Active = true; // needed for initial startup
                }
                else if (_auditorium.UnitControl.SupportsLFE2)
                {
                    ChannelsCol[4].Active = true;
                }
                else
                {
                    ChannelsCol[4].Active = false;
                }

                // The 5.1 layouts turn off indices 7 and 8. Of these layouts, only the biamp one
                // sets the crossovers to biamp mode.
                if (_channelConfig == ChannelConfiguration.ChConfig5_1 || _channelConfig == ChannelConfiguration.ChConfig5_1Biamp)
                {
                    ChannelsCol[7].Active = false;
                    ChannelsCol[8].Active = false;
                    ChannelsCol[7].Name = Resources.ChannelNameEX1;
                    ChannelsCol[8].Name = Resources.ChannelNameEX2;
                    if (_channelConfig == ChannelConfiguration.ChConfig5_1Biamp)
                    {
                        _crossovers.CrossoverMode = CrossoverCollection.CrossoverModes.Biamp;
                    }
                    else
                    {
                        _crossovers.CrossoverMode = CrossoverCollection.CrossoverModes.NoXover;
                    } 
                    SurroundDelayAvail = true;
                    BackSurroundsChannelsAvail = false;
                }
                else if (_channelConfig == ChannelConfiguration.ChConfig7_1SDDS)
                {
                    ChannelsCol[7].Active = true;
                    ChannelsCol[8].Active = true;
                    ChannelsCol[7].Name = Resources.ChannelNameLC;
                    ChannelsCol[8].Name = Resources.ChannelNameRC;
                    SurroundDelayAvail = true;
                    BackSurroundsChannelsAvail = false;
                    _crossovers.CrossoverMode = CrossoverCollection.CrossoverModes.NoXover;
                }
                else if (_channelConfig == ChannelConfiguration.ChConfig7_1DS || _channelConfig == ChannelConfiguration.chConfig7_1DSBiamp)
                {
                    // Both 7.1DS layouts enable back surrounds; only the biamp variant sets biamp
                    // crossover mode.
                    ChannelsCol[7].Active = true;
                    ChannelsCol[8].Active = true;
                    ChannelsCol[7].Name = Resources.ChannelNameLrs;
                    ChannelsCol[8].Name = Resources.ChannelNameRrs;
                    if (_channelConfig == ChannelConfiguration.chConfig7_1DSBiamp)
                    {
                        _crossovers.CrossoverMode = CrossoverCollection.CrossoverModes.Biamp;
                    }
                    else
                    {
                        _crossovers.CrossoverMode = CrossoverCollection.CrossoverModes.NoXover;
                    }      
                    SurroundDelayAvail = true;
                    BackSurroundsChannelsAvail = true;
                }
                else
                {
                    // Any other value, such as NumConfigurations or INVALID, becomes
                    // ChConfig7_1DS, so the label lookup below stays inside the six-entry array.
                    // Indices 7 and 8 keep the EX1 and EX2 names here.
                    _channelConfig = ChannelConfiguration.ChConfig7_1DS;
                    ChannelsCol[7].Active = true;
                    ChannelsCol[8].Active = true;
                    ChannelsCol[7].Name = Resources.ChannelNameEX1;
                    ChannelsCol[8].Name = Resources.ChannelNameEX2;
                    SurroundDelayAvail = true;
                    BackSurroundsChannelsAvail = true;
                    _crossovers.CrossoverMode = CrossoverCollection.CrossoverModes.NoXover;
                }
            }
            // The lookup stays in range because every path above leaves one of the first six
            // layout values.
            ChnlConfigBtnText = chnlConfigBtnText[(int)_channelConfig];
        }

        /// <summary>
        /// Copies the destination channel's EQ from the source in whichever EQ mode is active.
        /// </summary>
        public void CopyEqChnl(int ChnlDest, int ChnlSource)
        {
            if (_parametricEQ)
            {
               CopyParametricEqChnl(ChnlDest, ChnlSource);
            }
            else
            {
                CopyGraphicEqChnl(ChnlDest, ChnlSource);
            }
        }

        /// <summary>
        /// Takes the EQ array from the auditorium's current config and copies each band value by
        /// band number, so source and destination must have matching bands.
        /// </summary>
        private void CopyGraphicEqChnl(int ChnlDest, int ChnlSource)
        {
            var eqs = _auditorium.Config.EQs;
            var srceq = eqs.GetValue(ChnlSource) as EQ;
            var desteq = eqs.GetValue(ChnlDest) as EQ;
            foreach (var band in srceq.Bands)
            {
                desteq.Bands[(int)band.Band].Value = srceq.Bands[(int)band.Band].Value;
            }
        }

        /// <summary>
        /// Walks the destination bands in step with the source, copying gain, Q and frequency; the
        /// destination needs at least as many bands as the source.
        /// </summary>
        private void CopyParametricEqChnl(int ChnlDest, int ChnlSource)
        {
            var srceq = _peqs[ChnlSource];
            var desteq = _peqs[ChnlDest];
            var destEnum = desteq.GetEnumerator();
            destEnum.MoveNext();
            foreach (var srcBand in srceq)
            {
                (destEnum.Current as PEQBand).Gain = srcBand.Gain;
                (destEnum.Current as PEQBand).Q = srcBand.Q;
                (destEnum.Current as PEQBand).Freq = srcBand.Freq;
                destEnum.MoveNext();
            }
        }

        /// <summary>
        /// Copies the filter type and the low-pass and high-pass frequency, Q and gain through the
        /// destination filter's property setters.
        /// </summary>
        public void FilterCopyChnl(int ChnlDest, int ChnlSource)
        {
            _channels[ChnlDest].ChannelFilter.FilterType = _channels[ChnlSource].ChannelFilter.FilterType;

            _channels[ChnlDest].ChannelFilter.LPFreq = _channels[ChnlSource].ChannelFilter.LPFreq;
            _channels[ChnlDest].ChannelFilter.LPFQ = _channels[ChnlSource].ChannelFilter.LPFQ;
            _channels[ChnlDest].ChannelFilter.LPFGain = _channels[ChnlSource].ChannelFilter.LPFGain;
            
            _channels[ChnlDest].ChannelFilter.HPFreq = _channels[ChnlSource].ChannelFilter.HPFreq;
            _channels[ChnlDest].ChannelFilter.HPFQ = _channels[ChnlSource].ChannelFilter.HPFQ;
            _channels[ChnlDest].ChannelFilter.HPFGain = _channels[ChnlSource].ChannelFilter.HPFGain;
        }

        /// <summary>
        /// Raises SpkrLibFileName, the derived short name, so bindings to it refresh.
        /// </summary>
        public string SpkrLibFilePathName
        {
            get
            {
                return _spkrLibFileName;
            }
            set
            {
                if (value != _spkrLibFileName)
                {
                    _spkrLibFileName = value;
                    RaisePropertyChanged("SpkrLibFileName");
                }
            }
        }

        /// <summary>
        /// Returns the text after the last backslash; for example, "a\b\c.x" gives "c.x". With no
        /// backslash, LastIndexOf gives -1 and the whole string comes back. A path must be set
        /// first.
        /// </summary>
        public string SpkrLibFileName
        {
            get
            {
                int start = _spkrLibFileName.LastIndexOf('\\');
                return _spkrLibFileName.Substring(start + 1);
                 
            }
        }

        /// <summary>
        /// Copies the selected channel's crossover bands to every channel id below 5 except itself,
        /// LFE1 and LFE2.
        /// </summary>
        public void CrossoverCoypyAll()
        {
            var selectedChannel = SelectedChannel;
            var SrceChnl = selectedChannel.ChannelId;
            for (var DestChnl = Channel.Channels.Left; (int)DestChnl < 5; DestChnl++)
            {
                if (SrceChnl != DestChnl) 
                {
                    if ((DestChnl != Channel.Channels.LFE1) && (DestChnl != Channel.Channels.LFE2))
                    {
                        CrossoverCopy(SrceChnl, DestChnl);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the low, mid and high bands in turn.
        /// </summary>
        public void CrossoverCopy(Channel.Channels Source, Channel.Channels Dest)
        {
            CrossoverBandCopy(_crossovers[(int)Source].BandCol[(int)Crossover.Bands.Low],
                              _crossovers[(int)Dest].BandCol[(int)Crossover.Bands.Low]);
            CrossoverBandCopy(_crossovers[(int)Source].BandCol[(int)Crossover.Bands.Mid],
                              _crossovers[(int)Dest].BandCol[(int)Crossover.Bands.Mid]);  
            CrossoverBandCopy(_crossovers[(int)Source].BandCol[(int)Crossover.Bands.High],
                              _crossovers[(int)Dest].BandCol[(int)Crossover.Bands.High]);                          
        }

        /// <summary>
        /// Copies each field through the destination band's setters: both filter frequencies, gain,
        /// delay, the two PEQ sections and the HEQ and SEQ pairs.
        /// </summary>
        private void CrossoverBandCopy(CrossoverBand srcBand, CrossoverBand destBand)
        {
            destBand.LPFreq = srcBand.LPFreq;
            destBand.HPFreq = srcBand.HPFreq;
            destBand.Gain = srcBand.Gain;
            destBand.Delay = srcBand.Delay;
            destBand.PEQFreq_1 = srcBand.PEQFreq_1;
            destBand.PEQQ_1 = srcBand.PEQQ_1;
            destBand.PEQGain_1 = srcBand.PEQGain_1;
            destBand.PEQFreq_2 = srcBand.PEQFreq_2;
            destBand.PEQQ_2 = srcBand.PEQQ_2;
            destBand.PEQGain_2 = srcBand.PEQGain_2;
            destBand.HEQFreq = srcBand.HEQFreq;
            destBand.HEQGain = srcBand.HEQGain;
            destBand.SEQFreq = srcBand.SEQFreq;
            destBand.SEQGain = srcBand.SEQGain;
        }

        /// <summary>
        /// Set by SetActiveChannels from the layout; false only for drive-in.
        /// </summary>
        public bool SurroundDelayAvail
        {
            get
            {
                return _SurroundDelayAvail;
            }
            set
            {
                if (value != _SurroundDelayAvail)
                {
                    _SurroundDelayAvail = value;
                    RaisePropertyChanged("SurroundDelayAvail");
                }
            }
        }

        /// <summary>
        /// Unlike the other flags, this one pushes its value to every format on each write, even
        /// when it is unchanged.
        /// </summary>
        public bool BackSurroundsChannelsAvail
        {
            get
            {
                return _backSurroundsChannelsAvail;
            }
            set
            {
                if (value != _backSurroundsChannelsAvail)
                {
                    _backSurroundsChannelsAvail = value;
                    RaisePropertyChanged("BackSurroundsChannelsAvail");
                }
                foreach (Format f in _formats)
                {
                    f.BackSurroundsAvail = value;
                }
            }
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool doPolling
        {
            get
            {
                return true;
            }
        }
    }
}
