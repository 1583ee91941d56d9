/*
 * Models the content of a board EEPROM as an EepromContent object: scalar board fields guarded by
 * setter checks, plus typed lists of entries that callers edit in place because the list
 * properties have no setters. ChangeLogEntryCollection and EepromFirmwareEntryCollection each wrap
 * a synchronized ArrayList, reject null or wrongly typed items on every insert path, and can hand
 * out a live read-only view through ReadOnly. ReadOnlyWrapper builds and caches one private
 * ReadOnlyEepromContent per instance; it reads the original's fields directly and exposes
 * read-only list views, so later changes to the original show through it, while its own setters
 * throw NotSupportedException. Copies come from the copy constructor or UpdateFromTemplate, and
 * both share the entry objects rather than cloning them. UpdateFromTemplate refills the existing
 * lists, so views the wrapper built over those list objects keep pointing at current data.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;

namespace IxviTec.Client.Eeprom {

    /// <summary>
    /// Pair of a date and a non-null text with no setters; ToString renders it as
    /// [Date=...;Text=...], with the date in the current culture's general G format, and that
    /// string is how each change log line appears in EepromContent.ToString.
    /// </summary>
    [Serializable()]
    public class ChangeLogEntry {
        private DateTime    date;
        private string      text;

        public ChangeLogEntry(DateTime date, string text) {
            // Only text is checked; a DateTime cannot be null, so any date is accepted, including
            // DateTime.MinValue.
            if (text == null)
                throw new ArgumentNullException("text");

            this.date   = date;
            this.text   = text;

        } //ChangeLogEntry (DateTime, System.String)

        public DateTime Date {
            get {
                return date;

            } //Date (get)

        } //Date

        public string   Text {
            get {
                return text;

            } //Text (get)

        } //Text

        public override string ToString() {
            return string.Format("[Date={0:G};Text={1}]", date, text);
        }

    } //class ChangeLogEntry


    /// <summary>
    /// Typed list of ChangeLogEntry objects that forwards every IList call to innerList. The typed
    /// members and the explicit IList members run the same checks, so entries reach the list only
    /// as non-null ChangeLogEntry instances, whichever route adds them.
    /// </summary>
    [Serializable()]
    public class ChangeLogEntryCollection : IList {
        /// <summary>
        /// Either a synchronized ArrayList owned by this collection, or, for a view made by
        /// ReadOnly, a read-only wrapper over another collection's list.
        /// </summary>
        private IList   innerList;

        public ChangeLogEntryCollection() {
            // Synchronized makes each single call lock; a sequence such as reading Count and then
            // indexing still needs a lock on SyncRoot to stay consistent.
            innerList = ArrayList.Synchronized(new ArrayList());
        }

        public ChangeLogEntryCollection(ChangeLogEntryCollection list) {
            // Copies the entry references into a new synchronized list, so the two collections can
            // grow or shrink independently while sharing the ChangeLogEntry objects. Copying from
            // a read-only view still gives a writable list, and a null list throws
            // NullReferenceException.
            innerList = ArrayList.Synchronized(new ArrayList(list.innerList));
        }

        /// <summary>
        /// Called only by ReadOnly, to wrap an existing list without copying it.
        /// </summary>
        private ChangeLogEntryCollection(IList list) {
            innerList = list;
        }

        public static ChangeLogEntryCollection  ReadOnly(ChangeLogEntryCollection list) {
            if (list == null)
                throw new ArgumentNullException("list");

            // An already read-only collection is returned as is instead of being wrapped a second
            // time.
            if (list.IsReadOnly)
                return list;

            // ArrayList.ReadOnly gives a live view: a later Add or Clear on the source collection
            // shows through it, while writes through the view throw NotSupportedException.
            return (new ChangeLogEntryCollection(ArrayList.ReadOnly(list.innerList)));
        }

        public int  Count {
            get {
                return innerList.Count;
            }
        }

        public bool IsSynchronized {
            get {
                return innerList.IsSynchronized;
            }
        }

        public bool IsFixedSize {
            get {
                return innerList.IsFixedSize;
            }
        }

        public bool IsReadOnly {
            get {
                return innerList.IsReadOnly;
            }
        }

        public object   SyncRoot {
            get {
                return innerList.SyncRoot;
            }
        }

        object  IList.this[int index] {
            get {
                return innerList[index];
            }
            set {
                // The check runs before the store, so a rejected value leaves the slot unchanged.
                CheckObject(value);
                innerList[index] = value;
            }
        }

        public ChangeLogEntry   this[int index] {
            get {
                // The cast cannot fail, because every path that writes to the list checks the type
                // first.
                return (ChangeLogEntry)(innerList[index]);
            }
            set {
                CheckObject(value);
                innerList[index] = value;
            }
        }

        int IList.Add(object value) {
            CheckObject(value);
            return innerList.Add(value);
        }

        public int  Add(ChangeLogEntry value) {
            CheckObject(value);
            return innerList.Add(value);
        }

        public void Clear() {
            innerList.Clear();
        }

        bool    IList.Contains(object value) {
            return innerList.Contains(value);
        }

        /// <summary>
        /// Matching uses each entry's Equals; ChangeLogEntry does not override it, so only the very
        /// same instance is found.
        /// </summary>
        public bool Contains(ChangeLogEntry value) {
            return innerList.Contains(value);
        }

        int IList.IndexOf(object value) {
            return innerList.IndexOf(value);
        }

        public int  IndexOf(ChangeLogEntry value) {
            return innerList.IndexOf(value);
        }

        void IList.Insert(int index, object value) {
            CheckObject(value);
            innerList.Insert(index, value);
        }

        public void Insert(int index, ChangeLogEntry value) {
            CheckObject(value);
            innerList.Insert(index, value);
        }

        void IList.Remove(object value) {
            innerList.Remove(value);
        }

        /// <summary>
        /// Removes the first matching instance; there is no type check, so a value that is absent,
        /// or null, simply leaves the list as it is.
        /// </summary>
        public void Remove(ChangeLogEntry value) {
            innerList.Remove(value);
        }

        /// <summary>
        /// The index is not checked here; an out-of-range index throws from the inner list.
        /// </summary>
        void IList.RemoveAt(int index) {
            innerList.RemoveAt(index);
        }

        public void CopyTo(Array array, int index) {
            innerList.CopyTo(array, index);
        }

        public IEnumerator  GetEnumerator() {
            return innerList.GetEnumerator();
        }

        /// <summary>
        /// Throws ArgumentNullException for null and ArgumentException for any other type, for
        /// example a string passed in through the IList interface.
        /// </summary>
        private static void CheckObject(object value) {
            if (value == null)
                throw new ArgumentNullException("value");

            if (!(value is ChangeLogEntry))
                throw new ArgumentException(
                        "Value must be of type IxviTec.Client.ChangeLogEntry.");

        } //CheckObject (System.Object)

    } //class ChangeLogEntryCollection


    /// <summary>
    /// Mutable record whose setters enforce the field rules. Members are virtual so that
    /// ReadOnlyEepromContent can redirect reads to another instance and block writes.
    /// </summary>
    [Serializable()]
    public class EepromContent {
        private string              boardId;
        private string              boardTypeMajor;
        private string              boardTypeMinor;
        private string              description;
        private int                 hardwareRevision;
        private int                 patchLevel;
        private int                 errorMarker;
        private DateTime            productionDate;
        private string              producer;
        private bool                doNotUpdate;
        private BoardType           type;
        /// <summary>
        /// The list objects are created once per instance in a constructor and are never replaced
        /// afterwards, so views built over them stay attached to the live lists.
        /// </summary>
        private ChangeLogEntryCollection        changeLog;
        private VoltageSourceEntryCollection    voltageSources;
        private IOPinEntryCollection            ioPins;
        private PushButtonEntryCollection       pushButtons;
        private EepromFirmwareEntryCollection   storedFirmwareVersions;
        private ExtensionEntryCollection        extensions;

        /// <summary>
        /// Set by ReadOnlyWrapper on first use; it stays null until then, and also on any copy made
        /// by the copy constructor.
        /// </summary>
        private EepromContent   readOnlyWrapper;

        /// <summary>
        /// Defaults are empty strings, zero numbers, DateTime.MinValue, BoardType.Unknown and empty
        /// lists, so every getter returns non-null data from the start.
        /// </summary>
        public EepromContent() {
            this.boardId            = "";
            this.boardTypeMajor     = "";
            this.boardTypeMinor     = "";
            this.description        = "";
            this.hardwareRevision   = 0;
            this.patchLevel         = 0;
            this.errorMarker        = 0;
            this.productionDate     = DateTime.MinValue;
            this.producer           = "";
            this.doNotUpdate        = false;
            this.type               = BoardType.Unknown;
            this.changeLog          = new ChangeLogEntryCollection();
            this.voltageSources     = new VoltageSourceEntryCollection();
            this.ioPins             = new IOPinEntryCollection();
            this.pushButtons        = new PushButtonEntryCollection();
            this.storedFirmwareVersions = new EepromFirmwareEntryCollection();
            this.extensions         = new ExtensionEntryCollection();

        } //EepromContent ()

        /// <summary>
        /// Copies one level deep. Scalar fields and strings are copied, and each collection gets
        /// its own list, but the entries inside are shared. A read-only view is copied from the
        /// content it shows. A null template throws NullReferenceException.
        /// </summary>
        public EepromContent(EepromContent template) {
            /* Perform a deep copy */
            this.boardId            = template.BoardId;
            this.boardTypeMajor     = template.BoardTypeMajor;
            this.boardTypeMinor     = template.BoardTypeMinor;
            this.description        = template.Description;
            this.hardwareRevision   = template.HardwareRevision;
            this.patchLevel         = template.PatchLevel;
            this.errorMarker        = template.ErrorMarker;
            this.productionDate     = template.ProductionDate;
            this.producer           = template.Producer;
            this.doNotUpdate        = template.DoNotUpdate;
            this.type               = template.Type;
            if (this.changeLog != null)
                this.changeLog.Clear();
            // Reading through template's properties means a ReadOnlyEepromContent template
            // supplies its read-only views here, and these collection copy constructors turn them
            // into new writable lists.
            this.changeLog          = new ChangeLogEntryCollection(template.ChangeLog);
            this.voltageSources     = new VoltageSourceEntryCollection(template.VoltageSources);
            this.ioPins             = new IOPinEntryCollection(template.IOPins);
            this.pushButtons        = new PushButtonEntryCollection(template.PushButtons);
            this.storedFirmwareVersions = new EepromFirmwareEntryCollection(
                    template.StoredFirmwareVersions);
            this.extensions         = new ExtensionEntryCollection(template.Extensions);

        } //EepromContent (EepromContent)

        /// <summary>
        /// Overwrites this object with template's values in place. Scalar values are assigned
        /// straight to the fields, so this object's setters and their checks are not called.
        /// </summary>
        public virtual void UpdateFromTemplate(EepromContent template) {
            if (template == null)
                throw new ArgumentNullException("template");

            // Copying from itself or its own read-only wrapper would clear each collection and
            // then enumerate the now empty list, losing every entry. This early return prevents
            // that.
            if (System.Object.ReferenceEquals(template, this)
                    || System.Object.ReferenceEquals(template, this.readOnlyWrapper))
                return;

            /* Perform a deep copy of all values */
            this.boardId            = template.BoardId;
            this.boardTypeMajor     = template.BoardTypeMajor;
            this.boardTypeMinor     = template.BoardTypeMinor;
            this.description        = template.Description;
            this.hardwareRevision   = template.HardwareRevision;
            this.patchLevel         = template.PatchLevel;
            this.errorMarker        = template.ErrorMarker;
            this.productionDate     = template.ProductionDate;
            this.producer           = template.Producer;
            this.doNotUpdate        = template.DoNotUpdate;
            this.type               = template.Type;
            // Each list is cleared and refilled rather than replaced. The list objects stay the
            // same, so read-only views made earlier through ReadOnlyWrapper show the new entries.
            // Entries are added by reference, not cloned.
            this.changeLog.Clear();
            foreach (ChangeLogEntry entry in template.ChangeLog) {
                this.changeLog.Add(entry);
            }
            this.voltageSources.Clear();
            foreach (VoltageSourceEntry entry in template.VoltageSources) {
                this.voltageSources.Add(entry);
            }
            this.ioPins.Clear();
            foreach (IOPinEntry entry in template.IOPins) {
                this.ioPins.Add(entry);
            }
            this.pushButtons.Clear();
            foreach (PushButtonEntry entry in template.PushButtons) {
                this.pushButtons.Add(entry);
            }
            this.storedFirmwareVersions.Clear();
            foreach (EepromFirmwareEntry entry in template.StoredFirmwareVersions) {
                this.storedFirmwareVersions.Add(entry);
            }
            this.extensions.Clear();
            foreach (ExtensionEntry entry in template.Extensions) {
                this.extensions.Add(entry);
            }

        } //UpdateFromTemplate (EepromContent)

        /// <summary>
        /// Returns a view that reads this object live and rejects writes. A read-only instance
        /// returns itself, so asking a wrapper for its wrapper does not nest.
        /// </summary>
        public virtual EepromContent    ReadOnlyWrapper {
            get {
                if (IsReadOnly)
                    return this;

                /* Create and cache read-only wrapper upon first request. */
                if (readOnlyWrapper == null)
                    readOnlyWrapper
                            = new EepromContent.ReadOnlyEepromContent(this);

                return readOnlyWrapper;
            }
        }

        [Obsolete("Use EepromContent Constructor instead.")]
        public object   Clone() {
            return (new EepromContent(this));
        }

        /// <summary>
        /// False here and true in ReadOnlyEepromContent; ReadOnlyWrapper checks it so that it never
        /// wraps a wrapper.
        /// </summary>
        public virtual bool IsReadOnly {
            get {
                return false;
            }
        }

        public virtual string   BoardId {
            get {
                return boardId;
            }
            set {
                // Null is rejected, but an empty string is allowed and is the default; the other
                // string setters follow the same rule.
                CheckNotNull(value);

                boardId = value;
            }
        }

        public virtual string   BoardTypeMajor {
            get {
                return boardTypeMajor;
            }
            set {
                CheckNotNull(value);

                boardTypeMajor = value;
            }
        }

        public virtual string   BoardTypeMinor {
            get {
                return boardTypeMinor;
            }
            set {
                CheckNotNull(value);

                boardTypeMinor = value;
            }
        }

        public virtual string   Description {
            get {
                return description;
            }
            set {
                CheckNotNull(value);

                description = value;
            }
        }

        public virtual int  HardwareRevision {
            get {
                return hardwareRevision;
            }
            set {
                // The range 0 to 65535 fits the four hex digits ToString prints; for example 65536
                // throws ArgumentOutOfRangeException, and 4660 prints as 1234.
                CheckRange(value, 0, 65535);

                hardwareRevision = value;
            }
        }

        public virtual int  PatchLevel {
            get {
                return patchLevel;
            }
            set {
                // The range is 0 to 255, matching the two hex digits in ToString: 255 prints as FF
                // and 256 throws.
                CheckRange(value, 0, 255);

                patchLevel = value;
            }
        }

        public virtual int  ErrorMarker {
            get {
                return errorMarker;
            }
            set {
                // Same 0 to 255 range and two-digit hex output as PatchLevel.
                CheckRange(value, 0, 255);

                errorMarker = value;
            }
        }

        public virtual DateTime ProductionDate {
            get {
                return productionDate;
            }
            set {
                // No check is made: any DateTime is stored, and DateTime.MinValue remains until a
                // value is set.
                productionDate = value;
            }
        }

        public virtual string   Producer {
            get {
                return producer;
            }
            set {
                CheckNotNull(value);

                producer = value;
            }
        }

        public virtual bool DoNotUpdate {
            get {
                return doNotUpdate;
            }
            set {
                doNotUpdate = value;
            }
        }

        public virtual BoardType    Type {
            get {
                return type;
            }
            set {
                // IsDefined rejects a numeric value that has no named member, such as a cast
                // integer outside the enum, and the thrown InvalidEnumArgumentException carries
                // that raw number.
                if (!Enum.IsDefined(typeof(BoardType), value))
                    throw new InvalidEnumArgumentException("value",
                            (int)value, typeof(BoardType));

                type = value;
            }
        }

        /// <summary>
        /// The list properties have no setters; callers change contents through the returned
        /// collection, and the collection object behind each one stays the same for the life of the
        /// instance.
        /// </summary>
        public virtual ChangeLogEntryCollection ChangeLog {
            get {
                return changeLog;
            }
        }

        public virtual VoltageSourceEntryCollection VoltageSources {
            get {
                return voltageSources;
            }
        }

        public virtual IOPinEntryCollection IOPins {
            get {
                return ioPins;
            }
        }

        public virtual PushButtonEntryCollection    PushButtons {
            get {
                return pushButtons;
            }
        }

        public virtual EepromFirmwareEntryCollection    StoredFirmwareVersions {
            get {
                return storedFirmwareVersions;
            }
        }

        public virtual ExtensionEntryCollection Extensions {
            get {
                return extensions;
            }
        }

        /// <summary>
        /// Writes one line per scalar field, then one line per list entry numbered from zero, or an
        /// N/A line when a list is empty. Values are read through the virtual properties, so a
        /// derived class's getters are used. For example, a change log with two entries gives the
        /// lines Change Log[0] and Change Log[1].
        /// </summary>
        public override string  ToString() {
            StringBuilder   builder = new StringBuilder();

            builder.AppendFormat("Board ID         : {0}{1}", this.BoardId,
                    Environment.NewLine);
            builder.AppendFormat("Board Type Major : {0}{1}", this.BoardTypeMajor,
                    Environment.NewLine);
            builder.AppendFormat("Board Type Minor : {0}{1}", this.BoardTypeMinor,
                    Environment.NewLine);
            builder.AppendFormat("Description      : {0}{1}", this.Description,
                    Environment.NewLine);
            // Numbers print in hex: a HardwareRevision of 4660 shows as 1234, and a PatchLevel of
            // 10 shows as 0A.
            builder.AppendFormat("Hardware Rev.    : {0:X4}{1}", this.HardwareRevision,
                    Environment.NewLine);
            builder.AppendFormat("Patch Level      : {0:X2}{1}", this.PatchLevel,
                    Environment.NewLine);
            builder.AppendFormat("Error Marker     : {0:X2}{1}", this.ErrorMarker,
                    Environment.NewLine);
            builder.AppendFormat("Production Date  : {0:G}{1}", this.ProductionDate,
                    Environment.NewLine);
            builder.AppendFormat("Producer         : {0}{1}", this.Producer,
                    Environment.NewLine);
            builder.AppendFormat("Not Update Flag  : {0}{1}", this.DoNotUpdate,
                    Environment.NewLine);
            builder.AppendFormat("Board Type       : {0}{1}", this.Type,
                    Environment.NewLine);
            if (this.ChangeLog.Count > 0) {
                for (int index = 0; index < this.ChangeLog.Count; index++)
                    builder.AppendFormat("Change Log[{0}]    : {1}{2}", index,
                            this.ChangeLog[index], Environment.NewLine);
            }
            else {
                builder.AppendFormat("Change Log       : N/A{0}",
                        Environment.NewLine);
            }
            if (this.VoltageSources.Count > 0) {
                for (int index = 0; index < this.VoltageSources.Count; index++)
                    builder.AppendFormat("Voltage Source[{0}]: {1}{2}", index,
                            this.VoltageSources[index], Environment.NewLine);
            }
            else {
                builder.AppendFormat("Voltage Sources  : N/A{0}", Environment.NewLine);
            }
            if (this.IOPins.Count > 0) {
                for (int index = 0; index < this.IOPins.Count; index++)
                    builder.AppendFormat("IO Pin Block[{0}]  : {1}{2}", index,
                            this.IOPins[index], Environment.NewLine);
            }
            else {
                builder.AppendFormat("IO Pin Block     : N/A{0}", Environment.NewLine);
            }
            if (this.PushButtons.Count > 0) {
                for (int index = 0; index < this.PushButtons.Count; index++)
                    builder.AppendFormat("Push Button[{0}]   : {1}{2}", index,
                            this.PushButtons[index], Environment.NewLine);
            }
            else {
                builder.AppendFormat("Push Buttons     : N/A{0}", Environment.NewLine);
            }
            if (this.StoredFirmwareVersions.Count > 0) {
                for (int index = 0; index < this.StoredFirmwareVersions.Count;
                        index++) {
                    builder.AppendFormat("FW Version[{0}]    : {1}{2}", index,
                            this.StoredFirmwareVersions[index], Environment.NewLine);
                }
            }
            else {
                builder.AppendFormat("FW Versions      : N/A{0}", Environment.NewLine);
            }
            if (this.Extensions.Count > 0) {
                for (int index = 0; index < this.Extensions.Count; index++)
                    builder.AppendFormat("Extension[{0}]     : {1}{2}", index,
                            this.Extensions[index], Environment.NewLine);
            }
            else {
                builder.AppendFormat("Extensions       : N/A{0}", Environment.NewLine);
            }

            return builder.ToString();

        } //ToString ()

        /// <summary>
        /// Shared null guard for the string setters; the parameter name reported in the exception
        /// is always value.
        /// </summary>
        private static void CheckNotNull(object value) {
            if (value == null)
                throw new ArgumentNullException("value");

        } //CheckNotNull (System.Object)

        /// <summary>
        /// Both ends are inclusive: CheckRange(255, 0, 255) passes, while CheckRange(256, 0, 255)
        /// throws with the message Value must not be more than 255 or less than 0.
        /// </summary>
        private static void CheckRange(int value, int min, int max) {
            if ((value > max) || (value < min)) {
                string  message;

                message = string.Format("Value must not be more than {0} or less "
                        + "than {1}.", max, min);
                throw new ArgumentOutOfRangeException("value", value, message);
            }

        } //CheckRange (int, int, int)


        /// <summary>
        /// View over another EepromContent. Its getters read the wrapped object's private fields at
        /// call time, so values set on the original later show here, while its setters and
        /// UpdateFromTemplate throw NotSupportedException.
        /// </summary>
        [Serializable()]
        private class ReadOnlyEepromContent : EepromContent {
            /// <summary>
            /// The wrapped original; as a nested class, this type may read the original's private
            /// fields, and the getters below do exactly that.
            /// </summary>
            private EepromContent   eepromContent;

            /// <summary>
            /// The list views are built once in the constructor and returned by the list getters,
            /// so every call gives the same view object.
            /// </summary>
            private ChangeLogEntryCollection        changeLogWrapper;
            private VoltageSourceEntryCollection    voltageSourcesWrapper;
            private IOPinEntryCollection            ioPinsWrapper;
            private PushButtonEntryCollection       pushButtonsWrapper;
            private EepromFirmwareEntryCollection   storedFirmwareVersionsWrapper;
            private ExtensionEntryCollection        extensionsWrapper;

            public ReadOnlyEepromContent(EepromContent eepromContent) {
                this.eepromContent = eepromContent;

                // Each ReadOnly call wraps the original's own list object, so entries added to the
                // original later appear here; a null argument throws NullReferenceException at
                // this point.
                changeLogWrapper
                        = ChangeLogEntryCollection.ReadOnly(eepromContent.changeLog);
                voltageSourcesWrapper = VoltageSourceEntryCollection.ReadOnly(
                        eepromContent.voltageSources);
                ioPinsWrapper
                        = IOPinEntryCollection.ReadOnly(eepromContent.ioPins);
                pushButtonsWrapper
                        = PushButtonEntryCollection.ReadOnly(eepromContent.pushButtons);
                storedFirmwareVersionsWrapper
                        = EepromFirmwareEntryCollection.ReadOnly(
                            eepromContent.storedFirmwareVersions);
                extensionsWrapper = ExtensionEntryCollection.ReadOnly(
                        eepromContent.extensions);
            }

            /// <summary>
            /// Makes ReadOnlyWrapper return this object instead of building a wrapper of the
            /// wrapper.
            /// </summary>
            public override bool IsReadOnly {
                get {
                    return true;
                }
            }

            public override void UpdateFromTemplate(EepromContent template) {
                // Copying into the view is refused; updating the original instead changes what the
                // view shows.
                throw new NotSupportedException();
            }

            public override string  BoardId {
                get {
                    // Reads the original's field at call time, so a value set on the original
                    // after the wrapper was made is returned.
                    return eepromContent.boardId;
                }
                set {
                    // Every setter of this view throws NotSupportedException, whatever the value,
                    // including null.
                    throw new NotSupportedException();
                }
            }

            public override string  BoardTypeMajor {
                get {
                    return eepromContent.boardTypeMajor;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override string  BoardTypeMinor {
                get {
                    return eepromContent.boardTypeMinor;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override string  Description {
                get {
                    return eepromContent.description;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override int HardwareRevision {
                get {
                    return eepromContent.hardwareRevision;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override int PatchLevel {
                get {
                    return eepromContent.patchLevel;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override int ErrorMarker {
                get {
                    return eepromContent.errorMarker;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override DateTime ProductionDate {
                get {
                    return eepromContent.productionDate;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override string  Producer {
                get {
                    return eepromContent.producer;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override bool DoNotUpdate {
                get {
                    return eepromContent.doNotUpdate;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override BoardType    Type {
                get {
                    return eepromContent.type;
                }
                set {
                    throw new NotSupportedException();
                }
            }

            /// <summary>
            /// Returns the prebuilt read-only view; an Add or Clear through it throws
            /// NotSupportedException.
            /// </summary>
            public override ChangeLogEntryCollection    ChangeLog {
                get {
                    return changeLogWrapper;
                }
            }

            public override VoltageSourceEntryCollection    VoltageSources {
                get {
                    return voltageSourcesWrapper;
                }
            }

            public override IOPinEntryCollection    IOPins {
                get {
                    return ioPinsWrapper;
                }
            }

            public override PushButtonEntryCollection   PushButtons {
                get {
                    return pushButtonsWrapper;
                }
            }

            public override EepromFirmwareEntryCollection   StoredFirmwareVersions {
                get {
                    return storedFirmwareVersionsWrapper;
                }
            }

            public override ExtensionEntryCollection    Extensions {
                get {
                    return extensionsWrapper;
                }
            }

            /// <summary>
            /// Same layout as EepromContent.ToString, filled in through this view's getters, so it
            /// prints the original's current values.
            /// </summary>
            public override string  ToString() {
                StringBuilder   builder = new StringBuilder();

                builder.AppendFormat("Board ID         : {0}{1}", this.BoardId,
                        Environment.NewLine);
                builder.AppendFormat("Board Type Major : {0}{1}", this.BoardTypeMajor,
                        Environment.NewLine);
                builder.AppendFormat("Board Type Minor : {0}{1}", this.BoardTypeMinor,
                        Environment.NewLine);
                builder.AppendFormat("Description      : {0}{1}", this.Description,
                        Environment.NewLine);
                builder.AppendFormat("Hardware Rev.    : {0:X4}{1}", this.HardwareRevision,
                        Environment.NewLine);
                builder.AppendFormat("Patch Level      : {0:X2}{1}", this.PatchLevel,
                        Environment.NewLine);
                builder.AppendFormat("Error Marker     : {0:X2}{1}", this.ErrorMarker,
                        Environment.NewLine);
                builder.AppendFormat("Production Date  : {0:G}{1}", this.ProductionDate,
                        Environment.NewLine);
                builder.AppendFormat("Producer         : {0}{1}", this.Producer,
                        Environment.NewLine);
                builder.AppendFormat("Not Update Flag  : {0}{1}", this.DoNotUpdate,
                        Environment.NewLine);
                builder.AppendFormat("Board Type       : {0}{1}", this.Type,
                        Environment.NewLine);
                if (this.ChangeLog.Count > 0) {
                    for (int index = 0; index < this.ChangeLog.Count; index++)
                        builder.AppendFormat("Change Log[{0}]    : {1}{2}", index,
                                this.ChangeLog[index], Environment.NewLine);
                }
                else {
                    builder.AppendFormat("Change Log       : N/A{0}",
                            Environment.NewLine);
                }
                if (this.VoltageSources.Count > 0) {
                    for (int index = 0; index < this.VoltageSources.Count; index++)
                        builder.AppendFormat("Voltage Source[{0}]: {1}{2}", index,
                                this.VoltageSources[index], Environment.NewLine);
                }
                else {
                    builder.AppendFormat("Voltage Sources  : N/A{0}", Environment.NewLine);
                }
                if (this.IOPins.Count > 0) {
                    for (int index = 0; index < this.IOPins.Count; index++)
                        builder.AppendFormat("IO Pin Block[{0}]  : {1}{2}", index,
                                this.IOPins[index], Environment.NewLine);
                }
                else {
                    builder.AppendFormat("IO Pin Block     : N/A{0}", Environment.NewLine);
                }
                if (this.PushButtons.Count > 0) {
                    for (int index = 0; index < this.PushButtons.Count; index++)
                        builder.AppendFormat("Push Button[{0}]   : {1}{2}", index,
                                this.PushButtons[index], Environment.NewLine);
                }
                else {
                    builder.AppendFormat("Push Buttons     : N/A{0}", Environment.NewLine);
                }
                if (this.StoredFirmwareVersions.Count > 0) {
                    for (int index = 0; index < this.StoredFirmwareVersions.Count;
                            index++) {
                        builder.AppendFormat("FW Version[{0}]    : {1}{2}", index,
                                this.StoredFirmwareVersions[index], Environment.NewLine);
                    }
                }
                else {
                    builder.AppendFormat("FW Versions      : N/A{0}", Environment.NewLine);
                }
                if (this.Extensions.Count > 0) {
                    for (int index = 0; index < this.Extensions.Count; index++)
                        builder.AppendFormat("Extension[{0}]     : {1}{2}", index,
                                this.Extensions[index], Environment.NewLine);
                }
                else {
                    builder.AppendFormat("Extensions       : N/A{0}", Environment.NewLine);
                }

                return builder.ToString();

            } //ToString ()

        } //class ReadOnlyEepromContent

    } //class EepromContent


    /// <summary>
    /// Firmware record with no setters: a version, a start address and a program length, each
    /// limited to 0 to 0xFFFF, plus a collection of product names. Its value equality lets the
    /// firmware collection find an entry by content rather than by identity.
    /// </summary>
    [Serializable()]
    public class EepromFirmwareEntry {
        private int             firmwareVersion;
        private StringCollection    products;
        private int             startAddress;
        private int             programLength;

        public EepromFirmwareEntry(int firmwareVersion, ICollection products,
                int startAddress, int programLength) {
            // Checks run in parameter order, and each value is stored right after its own check.
            // The first bad argument throws; for example, a firmwareVersion of 65536 throws before
            // products is looked at.
            if ((firmwareVersion > 65535) || (firmwareVersion < 0))
                throw new ArgumentOutOfRangeException("firmwareVersion",
                        firmwareVersion,
                        "Firmware version must not be more than 0xFFFF or less "
                            + "than zero.");
            this.firmwareVersion = firmwareVersion;

            // products must not be null; it is handed to a new StringCollection, which is what
            // Products returns.
            if (products == null)
                throw new ArgumentNullException("products");

            this.products = new StringCollection(products);

            if ((startAddress > 65535) || (startAddress < 0))
                throw new ArgumentOutOfRangeException("startAddress",
                        startAddress,
                        "Start address must not be more than 0xFFFF or less "
                            + "than zero.");
            this.startAddress = startAddress;

            if ((programLength > 65535) || (programLength < 0))
                throw new ArgumentOutOfRangeException("programLength",
                        programLength,
                        "Program length must not be more than 0xFFFF or less "
                            + "than zero.");
            this.programLength = programLength;

        } //EepromFirmwareEntry (int, ICollection, int, int)

        public int FirmwareVersion {
            get {
                return firmwareVersion;
            }
        }

        public StringCollection Products {
            get {
                return products;
            }
        }

        public int  StartAddress {
            get {
                return startAddress;
            }
        }

        public int  ProgramLength {
            get {
                return programLength;
            }
        }

        /// <summary>
        /// Two entries are equal when firmware version, start address and product count match and
        /// each product of this entry is found in the other, in any order, so products A,B and B,A
        /// compare equal. A null or non-entry argument gives false.
        /// </summary>
        public override bool Equals(object obj) {
            EepromFirmwareEntry     otherEntry;

            otherEntry = obj as EepromFirmwareEntry;
            if (otherEntry == null)
                return false;

            if ((this.firmwareVersion != otherEntry.firmwareVersion)
                    || (this.startAddress != otherEntry.startAddress)
                    || (this.products.Count != otherEntry.products.Count)) {
                return false;
            }

            foreach (string product in this.products) {
                if (!otherEntry.products.Contains(product))
                    return false;
            }

            return true;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Braces are doubled in the format strings to print literal ones; for example, version
        /// 0x0102, products A and B, offset 0x0100 and length 0x0800 give [Version=0x0102;Supported
        /// Products={A,B}Offset=0x0100;Program Length=0x0800].
        /// </summary>
        public override string  ToString() {
            StringBuilder   builder = new StringBuilder();

            builder.AppendFormat("[Version=0x{0:X4};Supported Products={{",
                    this.firmwareVersion);
            for (int index = 0; index < this.products.Count; index++) {
                builder.Append(this.products[index]);
                // A comma follows every product except the last; an empty product list prints as
                // {}.
                if (index < this.products.Count-1)
                    builder.Append(',');
            }
            builder.AppendFormat("}}Offset=0x{0:X4};", this.startAddress);
            builder.AppendFormat("Program Length=0x{0:X4}]", this.programLength);

            return builder.ToString();

        } //ToString ()

    } //class EepromFirmwareEntry


    /// <summary>
    /// Same design as ChangeLogEntryCollection, applied to EepromFirmwareEntry objects.
    /// </summary>
    [Serializable()]
    public class EepromFirmwareEntryCollection : IList {
        private IList   innerList;

        public EepromFirmwareEntryCollection() {
            innerList = ArrayList.Synchronized(new ArrayList());
        }

        public EepromFirmwareEntryCollection(EepromFirmwareEntryCollection list) {
            // Copies the entry references into a new synchronized list; the EepromFirmwareEntry
            // objects stay shared, and a null list throws NullReferenceException.
            innerList = ArrayList.Synchronized(new ArrayList(list.innerList));
        }

        private EepromFirmwareEntryCollection(IList list) {
            innerList = list;
        }

        public static EepromFirmwareEntryCollection ReadOnly(
                EepromFirmwareEntryCollection list) {
            if (list == null)
                throw new ArgumentNullException("list");

            if (list.IsReadOnly)
                return list;

            // Live read-only view over the same inner list; writes through it throw
            // NotSupportedException.
            return (new EepromFirmwareEntryCollection(
                        ArrayList.ReadOnly(list.innerList)));
        }

        public int  Count {
            get {
                return innerList.Count;
            }
        }

        public bool IsSynchronized {
            get {
                return innerList.IsSynchronized;
            }
        }

        public bool IsFixedSize {
            get {
                return innerList.IsFixedSize;
            }
        }

        public bool IsReadOnly {
            get {
                return innerList.IsReadOnly;
            }
        }

        public object   SyncRoot {
            get {
                return innerList.SyncRoot;
            }
        }

        object  IList.this[int index] {
            get {
                return innerList[index];
            }
            set {
                CheckObject(value);
                innerList[index] = value;
            }
        }

        public EepromFirmwareEntry  this[int index] {
            get {
                // The cast cannot fail, because every write path runs CheckObject first.
                return (EepromFirmwareEntry)(innerList[index]);
            }
            set {
                CheckObject(value);
                innerList[index] = value;
            }
        }

        int IList.Add(object value) {
            CheckObject(value);
            return innerList.Add(value);
        }

        public int  Add(EepromFirmwareEntry value) {
            CheckObject(value);
            return innerList.Add(value);
        }

        public void Clear() {
            innerList.Clear();
        }

        bool    IList.Contains(object value) {
            return innerList.Contains(value);
        }

        /// <summary>
        /// Contains, IndexOf and Remove use EepromFirmwareEntry.Equals, so a separate instance with
        /// the same version, start address and products matches a stored entry.
        /// </summary>
        public bool Contains(EepromFirmwareEntry value) {
            return innerList.Contains(value);
        }

        int IList.IndexOf(object value) {
            return innerList.IndexOf(value);
        }

        public int  IndexOf(EepromFirmwareEntry value) {
            return innerList.IndexOf(value);
        }

        void IList.Insert(int index, object value) {
            CheckObject(value);
            innerList.Insert(index, value);
        }

        public void Insert(int index, EepromFirmwareEntry value) {
            CheckObject(value);
            innerList.Insert(index, value);
        }

        void IList.Remove(object value) {
            innerList.Remove(value);
        }

        public void Remove(EepromFirmwareEntry value) {
            innerList.Remove(value);
        }

        void IList.RemoveAt(int index) {
            innerList.RemoveAt(index);
        }

        public void CopyTo(Array array, int index) {
            innerList.CopyTo(array, index);
        }

        public IEnumerator  GetEnumerator() {
            return innerList.GetEnumerator();
        }

        /// <summary>
        /// Throws ArgumentNullException for null and ArgumentException for any object that is not
        /// an EepromFirmwareEntry.
        /// </summary>
        private static void CheckObject(object value) {
            if (value == null)
                throw new ArgumentNullException("value");

            if (!(value is EepromFirmwareEntry))
                throw new ArgumentException(
                        "Value must be of type IxviTec.Client.EepromFirmwareEntry.");

        } //CheckObject (System.Object)

    } //class EepromFirmwareEntryCollection


    /// <summary>
    /// Pairs a tag with a byte payload; the payload is copied on the way in and on the way out, so
    /// the stored bytes cannot be changed from outside this class.
    /// </summary>
    [Serializable()]
    public class ExtensionEntry {
        private int         tag;
        /// <summary>
        /// Private copy of the payload, 0 to 255 bytes long.
        /// </summary>
        private byte[]      value;

        public ExtensionEntry(int tag, byte[] value) {
            // The tag must be 0 to 255 inclusive; 256 or -1 throws ArgumentOutOfRangeException
            // before value is checked.
            if ((tag > 255) || (tag < 0))
                throw new ArgumentOutOfRangeException("tag", tag,
                        "Tag must not be more than 0xFF or less than zero.");
            this.tag = tag;

            if (value == null)
                throw new ArgumentNullException("value");
            // An empty array passes this check, while an array of 256 bytes throws an
            // ArgumentException that names value.
            if (value.Length > 255)
                throw new ArgumentException("The length of value must not exceed "
                        + "255 bytes.",
                        "value");
            // Clone copies the bytes, so later changes to the caller's array do not reach this
            // entry.
            this.value = (byte[])(value.Clone());

        } //ExtensionEntry (int, byte[])

        public int Tag {
            get {
                return tag;
            }
        }

        public byte[]   GetValue() {
            // Each call returns a fresh copy, so changing it leaves the entry's bytes as they
            // were.
            return (byte[])(value.Clone());
        }

        /// <summary>
        /// Tag 0x12 with the bytes 01 and AB gives [Tag=0x12;01,AB], and an empty payload gives
        /// [Tag=0x12;].
        /// </summary>
        public override string  ToString() {
            StringBuilder   builder = new StringBuilder();

            builder.AppendFormat("[Tag=0x{0:X2};", tag);
            for (int index = 0; index < this.value.Length; index++) {
                builder.AppendFormat("{0:X2}", this.value[index]);
                if (index < (this.value.Length - 1))
                    builder.Append(',');
            }
            builder.Append(']');

            return builder.ToString();

        } //ToString ()

    } //class ExtensionEntry

} //IxviTec.Client.Eeprom
