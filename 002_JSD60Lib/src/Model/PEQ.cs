/*
 * Holds one channel's parametric equalizer bands as an observable list and hands auditorium
 * assignment, reporting, device exchange, delta refresh and band-setting operations to each band
 * in list order. The constructor fills the list with one band per enum value from bass up to, but
 * not including, numBands, so list order follows enum order.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;


namespace JSD60Lib.Model
{
    [Serializable]
    public class PEQ : ObservableCollection<PEQBand>
    {
        private Auditorium _auditorium;
        private Channel.Channels _channel;
        public PEQ(Channel.Channels channel)
        {
            _channel = channel;
            for (PEQBand.peqbands band = PEQBand.peqbands.bass; band < PEQBand.peqbands.numBands; band++)
            {
                this.Add(new PEQBand(channel, band));
            }
        }

        public void AssignAuditorium(Auditorium auditorium)
        {
            _auditorium = auditorium;
            foreach (PEQBand peqBand in this)
            {
                peqBand.AssignAuditorium(auditorium);
            }
        }

        public string ReportPEQChannelConfiguration()
        {
            // The report is a header naming the channel, followed by each band's own section in
            // list order.
            string report = String.Format("# PEQ Channel {0} Configurations.\r\n", _channel);
            foreach(PEQBand peqBand in this)
            {
                report += peqBand.ReportPeqBandConfiguration();
            }

            return report;
        }

        public void ExchangeDeviceParams(bool send)
        {
            foreach (PEQBand peqBand in this)
            {
                peqBand.ExchangeDeviceParams(send);
            }
        }

        internal void UpdateDelta(long delta)
        {
            // Only the Equalization bit of the delta mask triggers anything; each band is then
            // asked to exchange with send set to false.
            if ((delta & (long)Connection.DeltaFlags.Equalization) != 0)
            {
                foreach(PEQBand peqBand in this)
                {
                    peqBand.ExchangeDeviceParams(false);
                }
            }
        }

        public void SetGraphicBandSettings()
        {
            foreach (PEQBand peqBand in this)
            {
                peqBand.SetGraphicBandSettings();
            }
        }
        public void FlattenBandSettings()
        {
            foreach (PEQBand peqBand in this)
            {
                peqBand.FlattenBandSettings();
            }
        }

        public void RestoreBandSettings()
        {
            // Restores only band0 through band7, indexing by the enum value cast to int, so this
            // relies on list position matching enum value as the constructor's loop lays it out
            // starting at bass.
            for( PEQBand.peqbands band = PEQBand.peqbands.band0; band <= PEQBand.peqbands.band7; band++)
            {
                this[(int)band].RestoreBandSettings();
            }
        }
    }

}
