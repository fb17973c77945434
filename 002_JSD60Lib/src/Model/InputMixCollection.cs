using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace JSD60Lib.Model {
    /// <summary>
    /// Serialized with the configuration. The auditorium link is excluded and must be restored by
    /// AssignAuditorium before the mixers are used.
    /// </summary>
    [Serializable()]
    public class InputMixCollection : ObservableCollection<InputMix> {

        [NonSerializedAttribute]
        private Auditorium _auditorium;      //link back to my auditorium
        public InputMixCollection() {
        }

        /// <summary>
        /// After object is de-serialized, need to populate link to auditroium object
        /// </summary>
        /// <param name="auditorium"></param>
        internal void AssignAuditorium(Auditorium auditorium) {
            _auditorium = auditorium;
            // Each mix needs the same link as well.
            foreach (InputMix inputMix in this) {
                inputMix.AssignAuditorium(_auditorium);
            }

        }


        /// <summary>
        /// Create text of input mixer parameters (level, mute, solo) from Left, Right, Center, LS, RS, BSL, BSR
        /// and LFE, T1, T2 and T3, T4 Spare 
        /// </summary>
        /// <returns> string of text that will be written to .sibl file </returns>
        public string ReportMixersConfiguration() {
            string outputText = "";
            // Mixer blocks follow collection order.
            foreach (InputMix mix in this) {
                outputText += mix.ReportMixerConfiguration();
            }
            return outputText;
        }

        /// <summary>
        /// Call send or receive Input Mixer parameters for all objects in collection
        /// </summary>
        /// <param name="send"></param>
        public void ExchangeDeviceParams(bool send) {
            foreach (InputMix mix in this) {
                mix.ExchangeDeviceParams(send);
            }
        }

        /// <summary>
        /// Update Deltad delays used in Input Mixer for all objects in collection
        /// </summary>
        public void UpdateDelta() {
            // 'Send' commands are not called.  Use logic to send if used here.
            foreach (InputMix mix in this) {
                mix.UpdateDelta();
            }
        }

        /// <summary>
        /// Determine the channel based on Decode and Source Configuration
        /// </summary>
        /// <param name="inputSource"></param>
        /// <param name="audioDecode"></param>
        public void MixerChannelDefualt(Format.InputSources inputSource, Format.AudioDecodes audioDecode) {
            // Needs AssignAuditorium first, since _auditorium.Config is read. For each mix,
            // DefaultMix runs before MixerChannelsSource and MixerChannelAvail.
            foreach (InputMix mix in this) {
                // set default mix on left channel
                mix.DefaultMix(inputSource , audioDecode, _auditorium.Config.ChannelConfig);
                mix.MixerChannelsSource(inputSource, audioDecode);
                mix.MixerChannelAvail(); 
            }
        }

        // called separately when user request 'update available input'
        public void MixerChannelsSource(Format.InputSources inputSource, Format.AudioDecodes audioDecode){
            // DefaultMix is not called here; only the source and availability steps run, in the
            // same order.
            foreach (InputMix mix in this){
                mix.MixerChannelsSource(inputSource, audioDecode);
                mix.MixerChannelAvail();
            }
        }

    }
}
