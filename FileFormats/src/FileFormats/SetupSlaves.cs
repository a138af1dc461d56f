/*
 * Holds which sensors and options are enabled as booleans, the only members XmlSerializer stores.
 * Two ignored properties pack them into bit masks: the byte Standard and the wider int Enabled.
 * Each getter ORs one mask per enabled flag, and each setter rebuilds every flag it covers from
 * the value. AutoPaint and AuxSensor are in neither mask.
 */
using System;
using System.Xml.Serialization;

namespace FileFormats
{
    public class SetupSlaves
    {
        public bool ODS_1 = true;
        public bool ODS_2;
        public bool ODS_3;
        public bool ODS_4;
        public bool ODS_5;
        public bool SwitchPod;
        public bool AutoStart;
        public bool AutoPaint;
        public bool AuxSensor;
        public bool GPS_Receiver;
        public bool TextureTrack_1;
        public bool TextureTrack_2;


        [XmlIgnore]
        public byte Standard
        {
            get
            {
                // TextureTrack_1 uses 0x81 and TextureTrack_2 0x82, which include the ODS_1 and
                // ODS_2 bits, so TextureTrack_1 alone gives 0x81 and setting that back turns ODS_1
                // on too; ODS_5 has no bit here.
                return (byte)(
                (ODS_1 ? 0x01 : 0) |
                (ODS_2 ? 0x02 : 0) |
                (SwitchPod ? 0x04 : 0) |
                (AutoStart ? 0x08 : 0) |
                (ODS_3 ? 0x10 : 0) |
                (ODS_4 ? 0x20 : 0) |
                (GPS_Receiver ? 0x40 : 0) |
                (TextureTrack_1 ? 0x81 : 0) |
                (TextureTrack_2 ? 0x82 : 0));
            }
            set
            {
                ODS_1 = (value & 0x01) > 0;
                ODS_2 = (value & 0x02) > 0;
                SwitchPod = (value & 0x04) > 0;
                AutoStart = (value & 0x08) > 0;
                ODS_3 = (value & 0x10) > 0;
                ODS_4 = (value & 0x20) > 0;
                GPS_Receiver = (value & 0x40) > 0;
                TextureTrack_1 = (value & 0x81) == 0x81;
                TextureTrack_2 = (value & 0x82) == 0x82;
            }
        }

        [XmlIgnore]
        public int Enabled
        {
            get
            {
                // ODS_5 (0x0180), TextureTrack_1 (0x0280) and TextureTrack_2 (0x0480) share bit
                // 0x0080, so the setter needs both bits of a mask: ODS_5 with TextureTrack_1 gives
                // 0x0380, which restores those two but not TextureTrack_2, since 0x0380 & 0x0480
                // is only 0x0080.
                return (
                (ODS_1 ? 0x0001 : 0) |
                (ODS_2 ? 0x0002 : 0) |
                (SwitchPod ? 0x0004 : 0) |
                (AutoStart ? 0x0008 : 0) |
                (ODS_3 ? 0x0010 : 0) |
                (ODS_4 ? 0x0020 : 0) |
                (GPS_Receiver ? 0x0040 : 0) | 
                (ODS_5 ? 0x0180 : 0) | 
                (TextureTrack_1 ? 0x0280 : 0) | 
                (TextureTrack_2 ? 0x0480 : 0));
            }
            set
            {
                ODS_1 = (value & 0x0001) > 0;
                ODS_2 = (value & 0x0002) > 0;
                SwitchPod = (value & 0x0004) > 0;
                AutoStart = (value & 0x0008) > 0;
                ODS_3 = (value & 0x0010) > 0;
                ODS_4 = (value & 0x0020) > 0;
                GPS_Receiver = (value & 0x0040) > 0;
                ODS_5 = (value & 0x0180) == 0x0180;
                TextureTrack_1 = (value & 0x0280) == 0x0280;
                TextureTrack_2 = (value & 0x0480) == 0x0480;
            }
        }
    }
}
