/*
 * Describes a headstage by serial number, optionally as one attached through a Sysavik unit with
 * its SCU serial and connector index, plus an enabled flag. Equality and hashing use only the
 * identity fields, so instances behave consistently as dictionary keys or set members.
 */
namespace GalmeNex
{
    public class InfoHeadstage
    {
        public string Serial { get; set; }
        public bool IsSysavik { get; set; }
        public string ScuSerial { get; set; }
        public string SysavikSerial { get; set; }
        public int SysavikHeadstageConnectorIndex { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Identity is Serial, IsSysavik and SysavikSerial only; ScuSerial, connector index and
        /// Enabled are ignored, so two headstages differing only in those compare equal.
        /// </summary>
        protected bool Equals(InfoHeadstage other)
        {
            return string.Equals(Serial, other.Serial) && IsSysavik == other.IsSysavik && string.Equals(SysavikSerial, other.SysavikSerial);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a derived-type instance never equals a base
            // instance even when the fields match.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((InfoHeadstage) obj);
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal headstages always hash
            // alike. A null string contributes 0, and unchecked lets the multiply by 397 wrap on
            // overflow instead of throwing.
            unchecked
            {
                var hashCode = (Serial != null ? Serial.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsSysavik.GetHashCode();
                hashCode = (hashCode * 397) ^ (SysavikSerial != null ? SysavikSerial.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// For a standalone headstage the Sysavik serial is an empty string, so two instances built
        /// here with the same serial compare equal.
        /// </summary>
        public InfoHeadstage(string serial)
        {
            Serial = serial;
            IsSysavik = false;
            ScuSerial = string.Empty;
            SysavikSerial = string.Empty;
            SysavikHeadstageConnectorIndex = -1;
            Enabled = true;
        }

        /// <summary>
        /// Incubator headstage constructor; IsSysavik is always true here.
        /// </summary>
        public InfoHeadstage(string serial, string scuSerial, string sysavikSerial, int sysavikHeadstageConnectorIndex)
        {
            Serial = serial;
            IsSysavik = true;
            ScuSerial = scuSerial;
            SysavikSerial = sysavikSerial;
            SysavikHeadstageConnectorIndex = sysavikHeadstageConnectorIndex;
            Enabled = true;
        }
    }
}
