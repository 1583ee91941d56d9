using IxviTec.Client;
using System;

namespace IxviTec.Client.Eeprom {
	/// <summary>
	/// <para>Represents the extensions supported by a SPI EEPROM.</para>
	/// </summary>
	[Serializable]
	public class ExtensionEntryCollection 
		:System.Collections.IList
	{
		/// <summary>
		/// This field is never null after construction. It is either a synchronized ArrayList owned
		/// by this instance or a read-only wrapper that shares another instance's list.
		/// </summary>
		System.Collections.IList innerList;

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> class.</para>
		/// </summary>
		public ExtensionEntryCollection()
			: base()
		{
			// Each single call on the list takes the list's lock. A sequence of calls, such as a
			// lookup followed by an insert, or a whole enumeration, is not atomic. Callers that
			// need that must lock SyncRoot themselves.
			this.innerList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());
		}

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> class with the specified list.</para>
		/// </summary>
		/// <param name="list">The list.</param>
		public ExtensionEntryCollection(ExtensionEntryCollection list)
			: base()
		{
			// This is a shallow copy: both collections share the same entry objects but have
			// separate lists. Passing null throws NullReferenceException when innerList is read,
			// not ArgumentNullException. The copy is always writable and synchronized, even when
			// the source is read-only.
			this.innerList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(list.innerList));
		}

		/// <summary>
		/// Adopts the given list without copying it. ReadOnly uses this to share storage with the
		/// source collection.
		/// </summary>
		private ExtensionEntryCollection(System.Collections.IList list)
			: base()
		{
			this.innerList = list;
		}

		/// <summary>
		/// <para>Obtains a <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> instance to that represents the specified list, as a read-only collection.</para>
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns>A <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> to read.</returns>
		/// <exception cref="T:System.ArgumentNullException">list is a null reference.</exception>
		public static ExtensionEntryCollection ReadOnly(ExtensionEntryCollection list)
		{
			if (list == null)
			{
				throw new System.ArgumentNullException("list");
			}

			// A collection that is already read-only is returned as it is, so repeated calls never
			// stack wrappers.
			if (list.IsReadOnly)
			{
				return list;
			}

			// Wraps the live inner list instead of copying it. Later changes made through the
			// original collection show through the read-only one. Any write through the wrapper
			// throws NotSupportedException.
			return new ExtensionEntryCollection(System.Collections.ArrayList.ReadOnly(list.innerList));
		}

		/// <summary>
		/// <para>Gets the number of element contained in the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>.</para>
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get
			{
				return innerList.Count;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> is synchronized (thread safe).</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.</value>
		public bool IsSynchronized
		{
			get
			{
				return innerList.IsSynchronized;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether  the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> has a fixed size.</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is fixed size; otherwise, <c>false</c>.</value>
		public bool IsFixedSize
		{
			get
			{
				return innerList.IsFixedSize;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> is a read-only collection.</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly
		{
			get
			{
				return innerList.IsReadOnly;
			}
		}

		/// <summary>
		/// <para>Gets the synchronization root object for <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>.</para>
		/// </summary>
		/// <value>The sync root.</value>
		public object SyncRoot
		{
			get
			{
				return innerList.SyncRoot;
			}
		}

		/// <summary>
		/// The untyped indexer runs the same CheckObject as the typed one, so an object set through
		/// IList cannot bypass the type rule.
		/// </summary>
		object System.Collections.IList.this[int index]
		{
			get
			{
				return innerList[index];
			}
			set
			{
				CheckObject(value);
				innerList[index] = value;
			}
		}

		/// <summary>
		/// <para>Gets or sets the <see cref="IxviTec.Client.Eeprom.ExtensionEntry"/> at the <see cref="IxviTec.Client.Eeprom.ExtensionEntryCollection"/> specified index.</para>
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The collecion is not writable.</exception>
		/// <exception cref="T:System.ArgumentNullException">When setting the value, value is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">When getting or setting the value, index is less than zero or greater than the value of the <see cref="Count"/></exception>
		public ExtensionEntry this[int index]
		{
			get
			{
				return (ExtensionEntry)innerList[index];
			}
			set
			{
				CheckObject(value);
				innerList[index] = value;
			}
		}

		/// <summary>
		/// Validates before the add, so a rejected value leaves the list unchanged.
		/// </summary>
		int System.Collections.IList.Add(object value)
		{
			CheckObject(value);
			return innerList.Add(value);
		}

		/// <summary>
		/// <para>Adds an element with the provided value to the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>.</para>
		/// </summary>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.ExtensionEntry"/> value of the element to add.</param>
		/// <returns>The index at which the value has been added.</returns>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		/// <exception cref="T:System.ArgumentNullException">The value is a null reference.</exception>
		public int Add(ExtensionEntry value)
		{
			CheckObject(value);
			return innerList.Add(value);
		}

		/// <summary>
		/// <para>Removes all elements from the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>.</para>
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		public void Clear()
		{
			// On a read-only view this throws NotSupportedException.
			innerList.Clear();
		}

		bool System.Collections.IList.Contains(object value)
		{
			return innerList.Contains(value);
		}

		/// <summary>
		/// <para>Determines whether the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> contains a specific element.</para>
		/// </summary>
		/// <param name="value">The object to locate in the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>. The value can be a null reference.</param>
		/// <returns>true if the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> contains the specified value; otherwise, false.</returns>
		public bool Contains(ExtensionEntry value)
		{
			return innerList.Contains(value);
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return innerList.IndexOf(value);
		}

		/// <summary>
		/// <para>Returns the zero-based index of the first occurrence of a value in the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> or in a portion.</para>
		/// </summary>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.ExtensionEntry"/> object to search for</param>
		/// <returns>The zero-based index of the first occurrence of the value parameter in the entire <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>, if found; otherwise, –1.</returns>
		public int IndexOf(ExtensionEntry value)
		{
			return innerList.IndexOf(value);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			CheckObject(value);
			innerList.Insert(index, value);
		}

		/// <summary>
		/// <para>Inserts an element into the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> at the specifed index</para>
		/// </summary>
		/// <param name="index">The zero-based index at which value has to inserted.</param>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.ExtensionEntry"/> to insert.</param>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero, or greater than the value of the <see cref="Count"/></exception>
		/// <exception cref="T:System.ArgumentNullException">value is a null reference.</exception>
		public void Insert(int index, ExtensionEntry value)
		{
			CheckObject(value);
			innerList.Insert(index, value);
		}

		/// <summary>
		/// Removing a missing value, null or an object of another type, does nothing and does not
		/// throw.
		/// </summary>
		void System.Collections.IList.Remove(object value)
		{
			innerList.Remove(value);
		}

		/// <summary>
		/// <para>Removes the first occurrence of a specified <see cref="IxviTec.Client.Eeprom.ExtensionEntry"/> from the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>.</para>
		/// </summary>
		/// <param name="value">The object to remove from the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>. The value can be a null reference.</param>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		public void Remove(ExtensionEntry value)
		{
			innerList.Remove(value);
		}

		/// <summary>
		/// RemoveAt is reachable only through IList. An index outside 0 to Count - 1 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		void System.Collections.IList.RemoveAt(int index)
		{
			innerList.RemoveAt(index);
		}

		/// <summary>
		/// <para>Copies the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> to the specified array, starting at the specified index in the array</para>
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>.</param>
		/// <param name="index">The zero-based index in array array at which copying begins.</param>
		/// <exception cref="T:System.ArgumentNullException">array is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero.</exception>
		/// <exception cref="T:System.ArgumentException">array is multidimensional; or index is equal to or greater than the length of array; or the number of elements in the source <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> greater than the available space from index to the end of the destination array; or the type specified in the source <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/> cannot be cast automatically to the type of the destination array.</exception>
		public void CopyTo(System.Array array, int index)
		{
			innerList.CopyTo(array, index);
		}

		/// <summary>
		/// <para>Returns an enumerator that can iterate through the <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>.</para>
		/// </summary>
		/// <returns>An enumerator for the entire <see cref="T:IxviTec.Client.Eeprom.ExtensionEntryCollection"/>.</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// Changing the list during enumeration makes the enumerator throw
			// InvalidOperationException. The enumerator does not hold the lock.
			return innerList.GetEnumerator();
		}

		/// <summary>
		/// Both the typed members and the explicit IList members pass through here. This keeps the
		/// list free of nulls and foreign types, which the typed indexer's cast relies on.
		/// </summary>
		private static void CheckObject(object value)
		{
			if (value == null)
			{
				throw new System.ArgumentNullException("value");
			}

			if (!(value is ExtensionEntry))
			{
				throw new System.ArgumentException("Value must be of type IxviTec.Client.ExtensionEntry.");
			}
		}
	}

	/// <summary>
	/// <para>Represents a collection of <see cref="T:System.Int32"/> objects.</para>
	/// </summary>
	[Serializable]
	public class Int32Collection : 
		System.Collections.ReadOnlyCollectionBase
	{
		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.Int32Collection"/> class.</para>
		/// </summary>
		/// <param name="sourceList">The source list.</param>
		/// <exception cref="T:System.ArgumentNullException">sourceList is a null reference.</exception>
		/// <exception cref="T:System.ArgumentException">An element in sourceList is a null reference or not of type <see cref="T:System.Int32"/>.</exception>
		public Int32Collection(System.Collections.ICollection sourceList)
			: base()
		{
			if (sourceList == null)
			{
				throw new System.ArgumentNullException("sourceList");
			}

			// Every element is validated before anything is added. A bad element throws and leaves
			// the collection unfilled, never half-filled. Later changes to sourceList are not
			// seen, because the values are copied in.
			foreach (object obj in sourceList)
			{
				if (obj == null)
				{
					throw new System.ArgumentException("Value must not be null.", "sourceList");
				}
				
				if (!(obj is System.Int32))
				{
					throw new System.ArgumentException("Value must be of type System.Int32.", "sourceList");
				}
			}

			// The values stay boxed. The collection has no mutators after this point, so its
			// contents are fixed for its lifetime. An empty source gives an empty collection.
			this.InnerList.AddRange(sourceList);
		}

		/// <summary>
		/// <para>Gets the <see cref="T:System.Int32"/> at the <see cref="IxviTec.Client.Eeprom.Int32Collection"/> specified index.</para>
		/// </summary>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero or greater than the value of the <see cref="#Count"/></exception>
		public int this[int index]
		{
			get
			{
				return (int)this.InnerList[index];
			}
		}

		/// <summary>
		/// <para>Returns the zero-based index of the first occurrence of a value in the <see cref="T:IxviTec.Client.Eeprom.Int32Collection">collection</see>.</para>
		/// </summary>
		/// <param name="value">An <see cref="T:System.Int32"/> value.</param>
		/// <returns>The zero-based index of the first occurrence of the value parameter in the entire collection, if found; otherwise, -1.</returns>
		public int IndexOf(int value)
		{
			// The argument is boxed for the search. Boxed Int32 values compare by value, so any
			// equal int is found.
			return this.InnerList.IndexOf(value);
		}

		/// <summary>
		/// <para>Determines whether the <see cref="T:IxviTec.Client.Eeprom.Int32Collection"/> contains a specific element.</para>
		/// </summary>
		/// <param name="value">An <see cref="T:System.Int32"/> value.</param>
		/// <returns>true if the <see cref="T:IxviTec.Client.Eeprom.Int32Collection"/> contains the specified value; otherwise, false.</returns>
		public bool Contains(int value)
		{
			return this.InnerList.Contains(value);
		}
	}

	/// <summary>
	/// <para>Represents the serialized properties of an IO Pin connector.</para>
	/// </summary>
	[Serializable]
	public class IOPinEntry
	{
		private int id;
		private Int32Collection pinNumbers;
		private string description;
		private string connectorTypeName;
		private IOPinDirection direction;
		private int requiredCurrent;
		private int minVoltage;
		private int maxVoltage;
		
		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.IOPinEntry"/> class.</para>
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="pinNumbers">The pin numbers. Only Int32 values are valid.</param>
		/// <param name="description">The description.</param>
		/// <param name="connectorTypeName">Name of the connector type.</param>
		/// <param name="direction">The direction of the IO Pin.</param>
		/// <param name="requiredCurrent">The required current.</param>
		/// <param name="minVoltage">The min voltage.</param>
		/// <param name="maxVoltage">The max voltage.</param>
		/// <exception cref="T:System.ArgumentNullException">pinNumbers or description or connectorTypeName is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">id or requiredCurrent is more than <c>0xFF</c>, minVoltage or maxVoltage is more than <c>0xFFFF</c>, or any of them is less than zero.</exception>
		/// <exception cref="T:System.ArgumentException">An element in pinNumbers collection is not of type <see cref="System.Int32"/>.</exception>
		/// <exception cref="T:System.ComponentModel.InvalidEnumArgumentException">direction is not a valid <see cref="T:IxviTec.Client.Eeprom.IOPinDirection"/> value.</exception>
		public IOPinEntry(int id, System.Collections.ICollection pinNumbers, string description, string connectorTypeName, 
			IOPinDirection direction, int requiredCurrent, int minVoltage, int maxVoltage)
			: base()
		{
			// The identifier must fit one unsigned byte, 0 to 255. Each argument is checked just
			// before it is stored, so the first invalid argument decides which exception is
			// thrown.
			if (id > 0xFF || id < 0)
			{
				throw new System.ArgumentOutOfRangeException("id", id, "ID must not be more than 0xFF or less than zero.");
			}

			this.id = id;

			if (pinNumbers == null)
			{
				throw new System.ArgumentNullException("pinNumbers");
			}

			// Copies the pin numbers into an immutable collection, so later edits to the caller's
			// collection do not change this entry. Elements that are not Int32 throw
			// ArgumentException from that constructor. An empty collection is accepted.
			this.pinNumbers = new IxviTec.Client.Eeprom.Int32Collection(pinNumbers);

			if (description == null)
			{
				throw new System.ArgumentNullException("description");
			}

			this.description = description;

			if (connectorTypeName == null)
			{
				throw new System.ArgumentNullException("connectorTypeName");
			}

			this.connectorTypeName = connectorTypeName;

			// Rejects any integer cast to IOPinDirection that names no member, including
			// combinations of members.
			if (!System.Enum.IsDefined(typeof(IxviTec.Client.Eeprom.IOPinDirection), direction))
			{
				throw new System.ComponentModel.InvalidEnumArgumentException("direction", (int)direction, typeof(IxviTec.Client.Eeprom.IOPinDirection));
			}

			this.direction = direction;

			// The current must fit one unsigned byte, 0 to 255.
			if (requiredCurrent > 0xFF || requiredCurrent < 0)
			{
				throw new System.ArgumentOutOfRangeException("requiredCurrent", requiredCurrent, "Required current must not be more than " +
					"0xFF or less than zero.");
			}

			this.requiredCurrent = requiredCurrent;

			// Both voltages must fit two unsigned bytes, 0 to 65535. Nothing checks that the
			// minimum is at most the maximum.
			if (minVoltage > 0xFFFF || minVoltage < 0)
			{
				throw new System.ArgumentOutOfRangeException("minVoltage", minVoltage, "Min voltage must not be more than 0xFF or less than zero.");
			}

			this.minVoltage = minVoltage;

			if (maxVoltage > 0xFFFF || maxVoltage < 0)
			{
				throw new System.ArgumentOutOfRangeException("maxVoltage", maxVoltage, "Max voltage must not be more than 0xFF or less than zero.");
			}

			this.maxVoltage = maxVoltage;
		}

		/// <summary>
		/// <para>Gets the identifier of the IO Pin.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The identifier.</value>
		public int Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// <para>Gets the pin numbers that are part of the IO Pin connector.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>An <see cref="T:IxviTec.Client.Eeprom.Int32Collection">Int32 collection</see> of pin numbers.</value>
		public IxviTec.Client.Eeprom.Int32Collection PinNumbers
		{
			get
			{
				return pinNumbers;
			}
		}

		/// <summary>
		/// <para>Gets the description of the IO Pin connector.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>A description.</value>
		public string Description
		{
			get
			{
				return description;
			}
		}

		/// <summary>
		/// <para>Gets the connector type name of the IO Pin.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The name of the connector type.</value>
		public string ConnectorTypeName
		{
			get
			{
				return connectorTypeName;
			}
		}

		/// <summary>
		/// <para>Gets the direction of the IO Pin.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The direction.</value>
		public IxviTec.Client.Eeprom.IOPinDirection Direction
		{
			get
			{
				return direction;
			}
		}

		/// <summary>
		/// <para>Gets the required current of the IO Pin.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The required current.</value>
		public int RequiredCurrent
		{
			get
			{
				return requiredCurrent;
			}
		}

		/// <summary>
		/// <para>Gets the min voltage of the IO Pin.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The minimum voltage.</value>
		public int MinVoltage
		{
			get
			{
				return minVoltage;
			}
		}

		/// <summary>
		/// <para>Gets the max voltage of the IO Pin.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The maximum voltage.</value>
		public int MaxVoltage
		{
			get
			{
				return maxVoltage;
			}
		}

		/// <summary>
		/// <para>Provides a string representation of the <see cref="T:IxviTec.Client.Eeprom.IOPinEntry"/>.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <returns>A string representation of the <see cref="T:IxviTec.Client.Eeprom.IOPinEntry"/></returns>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append('[');
			sb.AppendFormat("ID={0};", id);
			sb.Append("Pins={");
			// Separates pins with commas and adds none after the last. For example, pins 3 and 4
			// give "Pins={3,4};", and no pins give "Pins={};".
			for(int i = 0; i < this.pinNumbers.Count; i++)
			{
				sb.AppendFormat("{0}", this.pinNumbers[i]);
				if(i < this.pinNumbers.Count - 1)
				{
					sb.Append(',');
				}
			}
			sb.Append("};");
			sb.AppendFormat("Description={0};", description);
			sb.AppendFormat("Connector Type={0};", this.connectorTypeName);
			sb.AppendFormat("Direction={0};", direction);
			sb.AppendFormat("Required Current={0};", requiredCurrent);
			sb.AppendFormat("Min Voltage={0};", minVoltage);
			sb.AppendFormat("Max Voltage={0}", maxVoltage);
			sb.Append(']');

			return sb.ToString();
		}
	}

	/// <summary>
	/// <para>Represents a collection of <see cref="T:IxviTec.Client.Eeprom.IOPinEntry"/> objects.</para>
	/// </summary>
	[Serializable]
	public class IOPinEntryCollection 
		: System.Collections.IList
	{
		/// <summary>
		/// This is either this instance's own synchronized list or, when created by ReadOnly, a
		/// read-only wrapper over another collection's list.
		/// </summary>
		System.Collections.IList innerList;

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> class.</para>
		/// </summary>
		public IOPinEntryCollection()
			: base()
		{
			// Every single call is locked. Multi-step work, such as FindById followed by Add or a
			// full enumeration, needs a lock on SyncRoot to stay consistent under concurrent
			// writers.
			this.innerList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());
		}

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> class with the specified list.</para>
		/// </summary>
		/// <param name="list">The list.</param>
		public IOPinEntryCollection(IOPinEntryCollection list)
			: base()
		{
			// This is a shallow copy that shares the IOPinEntry objects. A null argument fails
			// with NullReferenceException. The copy is writable and synchronized whatever the
			// source was.
			this.innerList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(list.innerList));
		}

		/// <summary>
		/// Stores the given list as it is, so ReadOnly can share storage with the source.
		/// </summary>
		private IOPinEntryCollection(System.Collections.IList list)
			: base()
		{
			this.innerList = list;
		}

		/// <summary>
		/// <para>Obtains a <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> instance to that represents the specified list, as a read-only collection.</para>
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns>A <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> to read.</returns>
		/// <exception cref="T:System.ArgumentNullException">list is a null reference.</exception>
		public static IOPinEntryCollection ReadOnly(IOPinEntryCollection list)
		{
			if (list == null)
			{
				throw new System.ArgumentNullException("list");
			}

			// An already read-only collection is handed back unchanged, so wrappers are never
			// nested.
			if (list.IsReadOnly)
			{
				return list;
			}

			// Wraps the live inner list instead of copying it. Changes made through the original
			// collection stay visible, and writes through the wrapper throw NotSupportedException.
			return new IOPinEntryCollection(System.Collections.ArrayList.ReadOnly(list.innerList));
		}

		/// <summary>
		/// <para>Finds an <see cref="T:IxviTec.Client.Eeprom.IOPinEntry"/> object with the matching identifier.</para>
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>The object with the matching identifier or null if not found.</returns>
		public IOPinEntry FindById(int id)
		{
			// A linear scan that returns the first match. Add never checks identifiers, so
			// duplicates can exist, and later ones are unreachable here. Returns null when nothing
			// matches, including on an empty list. The cast in foreach cannot fail, because
			// CheckObject admits only IOPinEntry values.
			foreach (IOPinEntry ioPinEntry in this.innerList)
			{
				if (ioPinEntry.Id == id)
				{
					return ioPinEntry;
				}
			}

			return null;
		}

		/// <summary>
		/// <para>Gets the number of element contained in the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>.</para>
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get
			{
				return innerList.Count;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> is synchronized (thread safe).</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.</value>
		public bool IsSynchronized
		{
			get
			{
				return innerList.IsSynchronized;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether  the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> has a fixed size.</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is fixed size; otherwise, <c>false</c>.</value>
		public bool IsFixedSize
		{
			get
			{
				return innerList.IsFixedSize;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> is a read-only collection.</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly
		{
			get
			{
				return innerList.IsReadOnly;
			}
		}

		/// <summary>
		/// <para>Gets the synchronization root object for <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>.</para>
		/// </summary>
		/// <value>The sync root.</value>
		public object SyncRoot
		{
			get
			{
				return innerList.SyncRoot;
			}
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return innerList[index];
			}
			set
			{
				CheckObject(value);
				innerList[index] = value;
			}
		}

		/// <summary>
		/// <para>Gets or sets the <see cref="IxviTec.Client.Eeprom.IOPinEntry"/> at the <see cref="IxviTec.Client.Eeprom.IOPinEntryCollection"/> specified index.</para>
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The collecion is not writable.</exception>
		/// <exception cref="T:System.ArgumentNullException">When setting the value, value is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">When getting or setting the value, index is less than zero or greater than the value of the <see cref="Count"/></exception>
		public IOPinEntry this[int index]
		{
			get
			{
				return (IOPinEntry)innerList[index];
			}
			set
			{
				CheckObject(value);
				innerList[index] = value;
			}
		}

		int System.Collections.IList.Add(object value)
		{
			CheckObject(value);
			return innerList.Add(value);
		}

		/// <summary>
		/// <para>Adds an element with the provided value to the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>.</para>
		/// </summary>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.IOPinEntry"/> value of the element to add.</param>
		/// <returns>The index at which the value has been added.</returns>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		/// <exception cref="T:System.ArgumentNullException">The value is a null reference.</exception>
		public int Add(IOPinEntry value)
		{
			CheckObject(value);
			return innerList.Add(value);
		}

		/// <summary>
		/// <para>Removes all elements from the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>.</para>
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		public void Clear()
		{
			innerList.Clear();
		}

		bool System.Collections.IList.Contains(object value)
		{
			return innerList.Contains(value);
		}

		/// <summary>
		/// <para>Determines whether the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> contains a specific element.</para>
		/// </summary>
		/// <param name="value">The object to locate in the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>. The value can be a null reference.</param>
		/// <returns>true if the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> contains the specified value; otherwise, false.</returns>
		public bool Contains(IOPinEntry value)
		{
			return innerList.Contains(value);
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return innerList.IndexOf(value);
		}

		/// <summary>
		/// <para>Returns the zero-based index of the first occurrence of a value in the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> or in a portion.</para>
		/// </summary>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.IOPinEntry"/> object to search for</param>
		/// <returns>The zero-based index of the first occurrence of the value parameter in the entire <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>, if found; otherwise, –1.</returns>
		public int IndexOf(IOPinEntry value)
		{
			return innerList.IndexOf(value);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			CheckObject(value);
			innerList.Insert(index, value);
		}

		/// <summary>
		/// <para>Inserts an element into the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> at the specifed index</para>
		/// </summary>
		/// <param name="index">The zero-based index at which value has to inserted.</param>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.IOPinEntry"/> to insert.</param>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero, or greater than the value of the <see cref="Count"/></exception>
		/// <exception cref="T:System.ArgumentNullException">value is a null reference.</exception>
		public void Insert(int index, IOPinEntry value)
		{
			CheckObject(value);
			innerList.Insert(index, value);
		}

		void System.Collections.IList.Remove(object value)
		{
			innerList.Remove(value);
		}

		/// <summary>
		/// <para>Removes the first occurrence of a specified <see cref="IxviTec.Client.Eeprom.IOPinEntry"/> from the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>.</para>
		/// </summary>
		/// <param name="value">The object to remove from the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>. The value can be a null reference.</param>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		public void Remove(IOPinEntry value)
		{
			innerList.Remove(value);
		}

		void System.Collections.IList.RemoveAt(int index)
		{
			innerList.RemoveAt(index);
		}

		/// <summary>
		/// <para>Copies the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> to the specified array, starting at the specified index in the array</para>
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>.</param>
		/// <param name="index">The zero-based index in array array at which copying begins.</param>
		/// <exception cref="T:System.ArgumentNullException">array is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero.</exception>
		/// <exception cref="T:System.ArgumentException">array is multidimensional; or index is equal to or greater than the length of array; or the number of elements in the source <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> greater than the available space from index to the end of the destination array; or the type specified in the source <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/> cannot be cast automatically to the type of the destination array.</exception>
		public void CopyTo(System.Array array, int index)
		{
			innerList.CopyTo(array, index);
		}

		/// <summary>
		/// <para>Returns an enumerator that can iterate through the <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>.</para>
		/// </summary>
		/// <returns>An enumerator for the entire <see cref="T:IxviTec.Client.Eeprom.IOPinEntryCollection"/>.</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// Adding or removing while enumerating makes the enumerator throw
			// InvalidOperationException. Hold SyncRoot to keep other threads out.
			return innerList.GetEnumerator();
		}

		/// <summary>
		/// Guards every write path, typed or through IList, so the inner list holds only non-null
		/// IOPinEntry objects. FindById and the typed indexer rely on this when they cast.
		/// </summary>
		private static void CheckObject(object value)
		{
			if (value == null)
			{
				throw new System.ArgumentNullException("value");
			}

			if (!(value is IOPinEntry))
			{
				throw new System.ArgumentException("Value must be of type IxviTec.Client.IOPinEntry.");
			}
		}
	}

	/// <summary>
	/// <para>Represents the serialized properties of a push button.</para>
	/// </summary>
	[Serializable]
	public class PushButtonEntry
	{
		private int id;
		private string name;
		private ActiveLevel activeLevel;

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntry"/> class.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="name">The name.</param>
		/// <param name="activeLevel">The active level.</param>
		/// <exception cref="T:System.ArgumentNullException">name is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">id is more than <c>0xFF</c> or less than zero.</exception>
		/// <exception cref="T:System.ComponentModel.InvalidEnumArgumentException">activeLevel is not a valid <see cref="T:IxviTec.Client.Eeprom.ActiveLevel"/> value.</exception>
		public PushButtonEntry(int id, string name, ActiveLevel activeLevel)
			: base()
		{
			// The identifier must fit one unsigned byte, 0 to 255. The checks run in argument
			// order, so id errors are reported before name errors.
			if (id > 0xFF || id < 0)
			{
				throw new System.ArgumentOutOfRangeException("id", id, "ID must not be more than 0xFF or less than zero.");
			}

			this.id = id;
			
			if (name == null)
			{
				throw new System.ArgumentNullException("name");
			}

			this.name = name;
			
			// An integer cast to ActiveLevel that names no member is rejected here, so the
			// property always holds a defined value.
			if (!System.Enum.IsDefined(typeof(ActiveLevel), activeLevel))
			{
				throw new System.ComponentModel.InvalidEnumArgumentException("activeLevel", (int)activeLevel, typeof(ActiveLevel));
			}

			this.activeLevel = activeLevel;
		}

		/// <summary>
		/// <para>Gets the identifier of the push button.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The identifier.</value>
		public int Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// <para>Gets the name of the push button.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>
		/// <para>Gets the active level of the push button.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The active level.</value>
		public ActiveLevel ActiveLevel
		{
			get
			{
				return activeLevel;
			}
		}

		/// <summary>
		/// <para>Provides a string representation of the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntry"/>.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <returns>A string representation of the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntry"/></returns>
		public override string ToString()
		{
			// For example, id 2, name "Start" and a level printing as "Low" give
			// "[ID=2;Name=Start;Level=Low]". The level prints by its member name.
			return String.Format("[ID={0};Name={1};Level={2}]", this.id, this.name, this.activeLevel);
		}
	}

	/// <summary>
	/// <para>Represents a collection of <see cref="T:IxviTec.Client.Eeprom.PushButtonEntry"/> objects.</para>
	/// </summary>
	[Serializable]
	public class PushButtonEntryCollection 
		: System.Collections.IList
	{
		/// <summary>
		/// Owned and synchronized when constructed publicly. It is a shared read-only wrapper when
		/// created through ReadOnly.
		/// </summary>
		System.Collections.IList innerList;

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> class.</para>
		/// </summary>
		public PushButtonEntryCollection()
			: base()
		{
			// Single calls are locked. Enumeration and FindById walk the list without holding the
			// lock across the walk, so callers racing with writers should lock SyncRoot.
			this.innerList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());
		}

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> class with the specified list.</para>
		/// </summary>
		/// <param name="list">The list.</param>
		public PushButtonEntryCollection(PushButtonEntryCollection list)
			: base()
		{
			// This is a shallow copy that shares the entry objects. A null argument fails with
			// NullReferenceException. The result is always writable and synchronized.
			this.innerList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(list.innerList));
		}

		/// <summary>
		/// Takes the list as it is, with no copy, so the read-only view stays tied to the source.
		/// </summary>
		private PushButtonEntryCollection(System.Collections.IList list)
			: base()
		{
			this.innerList = list;
		}

		/// <summary>
		/// <para>Obtains a <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> instance to that represents the specified list, as a read-only collection.</para>
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns>A <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> to read.</returns>
		/// <exception cref="T:System.ArgumentNullException">list is a null reference.</exception>
		public static PushButtonEntryCollection ReadOnly(PushButtonEntryCollection list)
		{
			if (list == null)
			{
				throw new System.ArgumentNullException("list");
			}

			// An already read-only collection is returned as it is, so repeated calls never stack
			// wrappers.
			if (list.IsReadOnly)
			{
				return list;
			}

			// Wraps the live inner list. The result reflects later changes to the source, and
			// every write through it throws NotSupportedException.
			return new PushButtonEntryCollection(System.Collections.ArrayList.ReadOnly(list.innerList));
		}

		/// <summary>
		/// <para>Finds the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntry"/> with the ID.</para>
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns>The push button entry.</returns>
		public PushButtonEntry FindById(int id)
		{
			// Scans in list order and returns the first entry with the identifier, so a duplicate
			// identifier hides later entries. Returns null when none matches. An identifier
			// outside 0 to 0xFF never matches, because entries cannot hold one.
			foreach (PushButtonEntry pushButtonEntry in this.innerList)
			{
				if (pushButtonEntry.Id == id)
				{
					return pushButtonEntry;
				}
			}

			return null;
		}

		/// <summary>
		/// <para>Gets the number of element contained in the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>.</para>
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get
			{
				return innerList.Count;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> is synchronized (thread safe).</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.</value>
		public bool IsSynchronized
		{
			get
			{
				return innerList.IsSynchronized;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether  the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> has a fixed size.</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is fixed size; otherwise, <c>false</c>.</value>
		public bool IsFixedSize
		{
			get
			{
				return innerList.IsFixedSize;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> is a read-only collection.</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly
		{
			get
			{
				return innerList.IsReadOnly;
			}
		}

		/// <summary>
		/// <para>Gets the synchronization root object for <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>.</para>
		/// </summary>
		/// <value>The sync root.</value>
		public object SyncRoot
		{
			get
			{
				return innerList.SyncRoot;
			}
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return innerList[index];
			}
			set
			{
				CheckObject(value);
				innerList[index] = value;
			}
		}

		/// <summary>
		/// <para>Gets or sets the <see cref="IxviTec.Client.Eeprom.PushButtonEntry"/> at the <see cref="IxviTec.Client.Eeprom.PushButtonEntryCollection"/> specified index.</para>
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The collecion is not writable.</exception>
		/// <exception cref="T:System.ArgumentNullException">When setting the value, value is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">When getting or setting the value, index is less than zero or greater than the value of the <see cref="Count"/></exception>
		public PushButtonEntry this[int index]
		{
			get
			{
				return (PushButtonEntry)innerList[index];
			}
			set
			{
				CheckObject(value);
				innerList[index] = value;
			}
		}

		int System.Collections.IList.Add(object value)
		{
			CheckObject(value);
			return innerList.Add(value);
		}

		/// <summary>
		/// <para>Adds an element with the provided value to the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>.</para>
		/// </summary>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.PushButtonEntry"/> value of the element to add.</param>
		/// <returns>The index at which the value has been added.</returns>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		/// <exception cref="T:System.ArgumentNullException">The value is a null reference.</exception>
		public int Add(PushButtonEntry value)
		{
			CheckObject(value);
			return innerList.Add(value);
		}

		/// <summary>
		/// <para>Removes all elements from the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>.</para>
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		public void Clear()
		{
			innerList.Clear();
		}

		bool System.Collections.IList.Contains(object value)
		{
			return innerList.Contains(value);
		}

		/// <summary>
		/// <para>Determines whether the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> contains a specific element.</para>
		/// </summary>
		/// <param name="value">The object to locate in the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>. The value can be a null reference.</param>
		/// <returns>true if the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> contains the specified value; otherwise, false.</returns>
		public bool Contains(PushButtonEntry value)
		{
			return innerList.Contains(value);
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return innerList.IndexOf(value);
		}

		/// <summary>
		/// <para>Returns the zero-based index of the first occurrence of a value in the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> or in a portion.</para>
		/// </summary>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.PushButtonEntry"/> object to search for</param>
		/// <returns>The zero-based index of the first occurrence of the value parameter in the entire <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>, if found; otherwise, –1.</returns>
		public int IndexOf(PushButtonEntry value)
		{
			return innerList.IndexOf(value);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			CheckObject(value);
			innerList.Insert(index, value);
		}

		/// <summary>
		/// <para>Inserts an element into the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> at the specifed index</para>
		/// </summary>
		/// <param name="index">The zero-based index at which value has to inserted.</param>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.PushButtonEntry"/> to insert.</param>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero, or greater than the value of the <see cref="Count"/></exception>
		/// <exception cref="T:System.ArgumentNullException">value is a null reference.</exception>
		public void Insert(int index, PushButtonEntry value)
		{
			CheckObject(value);
			innerList.Insert(index, value);
		}

		void System.Collections.IList.Remove(object value)
		{
			innerList.Remove(value);
		}

		/// <summary>
		/// <para>Removes the first occurrence of a specified <see cref="IxviTec.Client.Eeprom.PushButtonEntry"/> from the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>.</para>
		/// </summary>
		/// <param name="value">The object to remove from the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>. The value can be a null reference.</param>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		public void Remove(PushButtonEntry value)
		{
			innerList.Remove(value);
		}

		void System.Collections.IList.RemoveAt(int index)
		{
			innerList.RemoveAt(index);
		}

		/// <summary>
		/// <para>Copies the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> to the specified array, starting at the specified index in the array</para>
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>.</param>
		/// <param name="index">The zero-based index in array array at which copying begins.</param>
		/// <exception cref="T:System.ArgumentNullException">array is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero.</exception>
		/// <exception cref="T:System.ArgumentException">array is multidimensional; or index is equal to or greater than the length of array; or the number of elements in the source <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> greater than the available space from index to the end of the destination array; or the type specified in the source <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/> cannot be cast automatically to the type of the destination array.</exception>
		public void CopyTo(System.Array array, int index)
		{
			innerList.CopyTo(array, index);
		}

		/// <summary>
		/// <para>Returns an enumerator that can iterate through the <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>.</para>
		/// </summary>
		/// <returns>An enumerator for the entire <see cref="T:IxviTec.Client.Eeprom.PushButtonEntryCollection"/>.</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// The enumeration is not locked, and a concurrent change makes the enumerator throw
			// InvalidOperationException.
			return innerList.GetEnumerator();
		}

		/// <summary>
		/// Every write path calls this, so the casts in FindById and the typed indexer never meet
		/// null or a foreign type.
		/// </summary>
		private static void CheckObject(object value)
		{
			if (value == null)
			{
				throw new System.ArgumentNullException("value");
			}

			if (!(value is PushButtonEntry))
			{
				throw new System.ArgumentException("Value must be of type IxviTec.Client.PushButtonEntry.");
			}
		}
	}

	/// <summary>
	/// <para>Represents a collection of <see cref="T:System.String"/> objects.</para>
	/// </summary>
	[Serializable]
	public class StringCollection : 
		System.Collections.ReadOnlyCollectionBase
	{
		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.StringCollection"/> class.</para>
		/// </summary>
		/// <param name="sourceList">The source list.</param>
		/// <exception cref="T:System.ArgumentNullException">sourceList is a null reference.</exception>
		/// <exception cref="T:System.ArgumentException">An element in sourceList is a null reference or not of type <see cref="T:System.String"/>.</exception>
		public StringCollection(System.Collections.ICollection sourceList)
			: base()
		{
			if (sourceList == null)
			{
				throw new System.ArgumentNullException("sourceList");
			}

			// Checks every element before adding any, so one bad element throws without a partial
			// fill. An empty source is accepted and gives an empty collection.
			foreach (object obj in sourceList)
			{
				if (obj == null)
				{
					throw new System.ArgumentException("Value must not be null.", "sourceList");
				}
				
				if (!(obj is System.String))
				{
					throw new System.ArgumentException("Value must be of type System.String.", "sourceList");
				}
			}

			// Only references are copied, and string is immutable, so the contents cannot change
			// after construction.
			this.InnerList.AddRange(sourceList);
		}

		/// <summary>
		/// <para>Gets the <see cref="T:System.String"/> at the <see cref="IxviTec.Client.Eeprom.StringCollection"/> specified index.</para>
		/// </summary>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero or greater than the value of the <see cref="#Count"/></exception>
		public string this[int index]
		{
			get
			{
				return (string)this.InnerList[index];
			}
		}

		/// <summary>
		/// <para>Returns the zero-based index of the first occurrence of a value in the <see cref="T:IxviTec.Client.Eeprom.StringCollection">collection</see>.</para>
		/// </summary>
		/// <param name="value">An <see cref="T:System.String"/> value.</param>
		/// <returns>The zero-based index of the first occurrence of the value parameter in the entire collection, if found; otherwise, -1.</returns>
		public int IndexOf(string value)
		{
			return this.InnerList.IndexOf(value);
		}

		/// <summary>
		/// <para>Determines whether the <see cref="T:IxviTec.Client.Eeprom.StringCollection"/> contains a specific element.</para>
		/// </summary>
		/// <param name="value">An <see cref="T:System.String"/> value.</param>
		/// <returns>true if the <see cref="T:IxviTec.Client.Eeprom.StringCollection"/> contains the specified value; otherwise, false.</returns>
		public bool Contains(string value)
		{
			// String equality is by value and ordinal, so "A" and "a" are different. A null
			// argument returns false, because null elements are never stored.
			return this.InnerList.Contains(value);
		}
	}

	/// <summary>
	/// <para>Represents the serialized properties of a voltage source.</para>
	/// </summary>
	[Serializable]
	public class VoltageSourceEntry
	{
		private int id;
		private string description;
		private int i2cAddress;
		private int type;
		private int minVoltage;
		private int maxVoltage;
		private int voltageSteps;

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntry"/> class.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="description">The description.</param>
		/// <param name="i2cAddress">The I2C address.</param>
		/// <param name="type">The type.</param>
		/// <param name="minVoltage">The min voltage.</param>
		/// <param name="maxVoltage">The max voltage.</param>
		/// <param name="voltageSteps">The voltage steps.</param>
		/// <exception cref="T:System.ArgumentNullException">description is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">id or i2cAddress or type is more than <c>0xFF</c>, minVoltage or maxVoltage or voltageSteps is more than <c>0xFFFF</c>, or any of them is less than zero.</exception>
		public VoltageSourceEntry(int id, string description, int i2cAddress, int type, int minVoltage, int maxVoltage, int voltageSteps)
			: base()
		{
			// The identifier, I2C address and type must each fit one unsigned byte, 0 to 255.
			// Voltages and steps must fit two unsigned bytes, 0 to 65535. The first failing
			// argument in parameter order is the one reported.
			if (id > 0xFF || id < 0)
			{
				throw new System.ArgumentOutOfRangeException("id", id, "ID must not be more than 0xFF or less than zero.");
			}

			this.id = id;

			if (description == null)
			{
				throw new System.ArgumentNullException("description");
			}

			this.description = description;

			if (i2cAddress > 0xFF || i2cAddress < 0)
			{
				throw new System.ArgumentOutOfRangeException("i2cAddress", i2cAddress, "I2C address must not be more than 0xFF or less than zero.");
			}

			this.i2cAddress = i2cAddress;

			if (type > 0xFF || type < 0)
			{
				throw new System.ArgumentOutOfRangeException("type", type, "Type must not be more than 0xFF or less than zero.");
			}

			this.type = type;

			// The bounds are checked one by one. A minimum above the maximum, or zero steps, is
			// still accepted.
			if (minVoltage > 0xFFFF || minVoltage < 0)
			{
				throw new System.ArgumentOutOfRangeException("minVoltage", minVoltage, "MinVoltage must not be more than 0xFFFF or less than zero.");
			}

			this.minVoltage = minVoltage;

			if (maxVoltage > 0xFFFF || maxVoltage < 0)
			{
				throw new System.ArgumentOutOfRangeException("maxVoltage", maxVoltage, "MaxVoltage must not be more than 0xFFFF or less than zero.");
			}

			this.maxVoltage	= maxVoltage;

			// Zero is allowed. Code that divides by the step count must handle it.
			if(voltageSteps > 0xFFFF || voltageSteps < 0)
			{
				throw new System.ArgumentOutOfRangeException("voltageSteps", voltageSteps, "Voltage steps must not be more than 0xFFFF or less than zero.");
			}

			this.voltageSteps = voltageSteps;
		}

		/// <summary>
		/// <para>Gets the identifier of the voltage source.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The identifier.</value>
		public int Id
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// <para>Gets the description of the voltage source.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>A description.</value>
		public string Description
		{
			get
			{
				return description;
			}
		}

		/// <summary>
		/// <para>Gets the I2C address of the voltage source.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The I2C address.</value>
		public int I2cAddress
		{
			get
			{
				return i2cAddress;
			}
		}

		/// <summary>
		/// <para>Gets the type of the voltage source.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The type.</value>
		public int Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// <para>Gets the minimum voltage of the voltage source, expressed in Millivolts.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The minimum voltage.</value>
		public int MinVoltage
		{
			get
			{
				return minVoltage;
			}
		}

		/// <summary>
		/// <para>Gets the maximum voltage of the voltage source, expressed in Millivolts.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <value>The maximum voltage.</value>
		public int MaxVoltage
		{
			get
			{
				return maxVoltage;
			}
		}

		/// <summary>
		/// <para>Gets the voltage steps.</para>
		/// </summary>
		/// <value>The voltage steps.</value>
		public int VoltageSteps
		{
			get
			{
				return voltageSteps;
			}
		}

		/// <summary>
		/// <para>Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.</para>
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		///	<c>true</c> if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// A null argument, or an object of another type, makes the cast yield null, so the
			// method returns false instead of throwing.
			VoltageSourceEntry voltageSourceEntry = obj as VoltageSourceEntry;
			if(voltageSourceEntry == null)
			{
				return false;
			}

			// This is value equality. Two separate instances with matching fields compare equal,
			// so Contains, IndexOf and Remove on VoltageSourceEntryCollection match by these
			// fields, not by instance. The description is never null here, because the constructor
			// rejects null.
			return this.id == voltageSourceEntry.id
				&& this.description.Equals(voltageSourceEntry.description)
				&& this.i2cAddress == voltageSourceEntry.i2cAddress
				&& this.minVoltage == voltageSourceEntry.minVoltage
				&& this.maxVoltage == voltageSourceEntry.maxVoltage
				&& this.voltageSteps == voltageSourceEntry.voltageSteps;
		}

		/// <summary>
		/// <para>Serves as a hash function for a particular type.</para>
		/// </summary>
		/// <returns>
		/// <para>A hash code for the current <see cref="T:System.Object"/>.</para>
		/// </returns>
		public override int GetHashCode()
		{
			// Combines the fields with XOR, so equal fields cancel each other. For example, id 1
			// with i2cAddress 1 contributes 1 ^ 1 = 0, the same as id 0 with i2cAddress 0. Such
			// collisions only cost speed in hashed lookups and never affect correctness. Any field
			// that Equals compares must also be mixed in here, so that equal entries always hash
			// alike.
			return this.id.GetHashCode()
				^ this.description.GetHashCode()
				^ this.i2cAddress.GetHashCode()
				^ this.minVoltage.GetHashCode()
				^ this.maxVoltage.GetHashCode()
				^ this.voltageSteps.GetHashCode();
		}
		
		/// <summary>
		/// <para>Provides a string representation of the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntry"/>.</para>
		/// <para>Scope: Public.</para>
		/// </summary>
		/// <returns>A string representation of the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntry"/></returns>
		public override string ToString()
		{
			// The address is written as two uppercase hex digits after "0x". For example, 58
			// appears as "Address=0x3A" and 5 as "Address=0x05". All other values are printed in
			// decimal.
			return String.Format("[ID={0};Description={1};Address=0x{2:X2};Type={3};Min Voltage={4};Max Voltage={5},Voltage Steps={6}]", this.id, this.description, this.i2cAddress, this.type, this.minVoltage, this.maxVoltage, this.voltageSteps);
		}
	}

	/// <summary>
	/// <para>Represents a collection of <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntry"/> objects.</para>
	/// </summary>
	[Serializable]
	public class VoltageSourceEntryCollection
		: System.Collections.IList
	{
		/// <summary>
		/// Owned and synchronized when constructed publicly. It is a read-only wrapper sharing the
		/// source list when created by ReadOnly.
		/// </summary>
		System.Collections.IList innerList;

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> class.</para>
		/// </summary>
		public VoltageSourceEntryCollection()
			: base()
		{
			// Single calls are locked. Multi-step sequences and enumeration need an explicit lock
			// on SyncRoot when other threads write.
			this.innerList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());
		}

		/// <summary>
		/// <para>Initializes a new instance of the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> class with the specified list.</para>
		/// </summary>
		/// <param name="list">The list.</param>
		public VoltageSourceEntryCollection(VoltageSourceEntryCollection list)
			: base()
		{
			// This is a shallow copy that shares the VoltageSourceEntry objects. A null argument
			// throws NullReferenceException. The copy is writable and synchronized.
			this.innerList = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList(list.innerList));
		}

		/// <summary>
		/// Keeps the passed list without copying, so the ReadOnly view shares storage with its
		/// source.
		/// </summary>
		private VoltageSourceEntryCollection(System.Collections.IList list)
			: base()
		{
			this.innerList = list;
		}

		/// <summary>
		/// <para>Obtains a <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> instance to that represents the specified list, as a read-only collection.</para>
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns>A <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> to read.</returns>
		/// <exception cref="T:System.ArgumentNullException">list is a null reference.</exception>
		public static VoltageSourceEntryCollection ReadOnly(VoltageSourceEntryCollection list)
		{
			if (list == null)
			{
				throw new System.ArgumentNullException("list");
			}

			// An already read-only collection is returned as it is, so repeated calls never stack
			// wrappers.
			if (list.IsReadOnly)
			{
				return list;
			}

			// Wraps the live inner list. Later changes through the source stay visible, and writes
			// through the wrapper throw NotSupportedException.
			return new VoltageSourceEntryCollection(System.Collections.ArrayList.ReadOnly(list.innerList));
		}

		/// <summary>
		/// <para>Finds the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntry"/> with the ID.</para>
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns>The voltage source entry.</returns>
		public VoltageSourceEntry FindById(int id)
		{
			// Returns the first entry with the identifier, or null if there is none. The scan is
			// linear, and duplicates are not prevented on insertion.
			foreach (VoltageSourceEntry voltageSourceEntry in this.innerList)
			{
				if (voltageSourceEntry.Id == id)
				{
					return voltageSourceEntry;
				}
			}

			return null;
		}

		/// <summary>
		/// <para>Gets the number of element contained in the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>.</para>
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get
			{
				return innerList.Count;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> is synchronized (thread safe).</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.</value>
		public bool IsSynchronized
		{
			get
			{
				return innerList.IsSynchronized;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether  the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> has a fixed size.</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is fixed size; otherwise, <c>false</c>.</value>
		public bool IsFixedSize
		{
			get
			{
				return innerList.IsFixedSize;
			}
		}

		/// <summary>
		/// <para>Gets a value indicating whether the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> is a read-only collection.</para>
		/// </summary>
		/// <value>
		///    <c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly
		{
			get
			{
				return innerList.IsReadOnly;
			}
		}

		/// <summary>
		/// <para>Gets the synchronization root object for <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>.</para>
		/// </summary>
		/// <value>The sync root.</value>
		public object SyncRoot
		{
			get
			{
				return innerList.SyncRoot;
			}
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return innerList[index];
			}
			set
			{
				// Validates through the same check as the typed indexer, so the IList path cannot
				// store other types.
				CheckObject(value);
				innerList[index] = value;
			}
		}

		/// <summary>
		/// <para>Gets or sets the <see cref="IxviTec.Client.Eeprom.VoltageSourceEntry"/> at the <see cref="IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> specified index.</para>
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The collecion is not writable.</exception>
		/// <exception cref="T:System.ArgumentNullException">When setting the value, value is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">When getting or setting the value, index is less than zero or greater than the value of the <see cref="Count"/></exception>
		public VoltageSourceEntry this[int index]
		{
			get
			{
				return (VoltageSourceEntry)innerList[index];
			}
			set
			{
				CheckObject(value);
				innerList[index] = value;
			}
		}

		int System.Collections.IList.Add(object value)
		{
			CheckObject(value);
			return innerList.Add(value);
		}

		/// <summary>
		/// <para>Adds an element with the provided value to the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>.</para>
		/// </summary>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.VoltageSourceEntry"/> value of the element to add.</param>
		/// <returns>The index at which the value has been added.</returns>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		/// <exception cref="T:System.ArgumentNullException">The value is a null reference.</exception>
		public int Add(VoltageSourceEntry value)
		{
			CheckObject(value);
			return innerList.Add(value);
		}

		/// <summary>
		/// <para>Removes all elements from the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>.</para>
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		public void Clear()
		{
			innerList.Clear();
		}

		bool System.Collections.IList.Contains(object value)
		{
			return innerList.Contains(value);
		}

		/// <summary>
		/// <para>Determines whether the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> contains a specific element.</para>
		/// </summary>
		/// <param name="value">The object to locate in the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>. The value can be a null reference.</param>
		/// <returns>true if the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> contains the specified value; otherwise, false.</returns>
		public bool Contains(VoltageSourceEntry value)
		{
			// Matches by VoltageSourceEntry.Equals. Any entry with equal field values is found,
			// not only the same instance.
			return innerList.Contains(value);
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return innerList.IndexOf(value);
		}

		/// <summary>
		/// <para>Returns the zero-based index of the first occurrence of a value in the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> or in a portion.</para>
		/// </summary>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.VoltageSourceEntry"/> object to search for</param>
		/// <returns>The zero-based index of the first occurrence of the value parameter in the entire <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>, if found; otherwise, –1.</returns>
		public int IndexOf(VoltageSourceEntry value)
		{
			// Returns the first entry equal by value. The index can point at another instance with
			// the same fields.
			return innerList.IndexOf(value);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			CheckObject(value);
			innerList.Insert(index, value);
		}

		/// <summary>
		/// <para>Inserts an element into the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> at the specifed index</para>
		/// </summary>
		/// <param name="index">The zero-based index at which value has to inserted.</param>
		/// <param name="value">The <see cref="IxviTec.Client.Eeprom.VoltageSourceEntry"/> to insert.</param>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero, or greater than the value of the <see cref="Count"/></exception>
		/// <exception cref="T:System.ArgumentNullException">value is a null reference.</exception>
		public void Insert(int index, VoltageSourceEntry value)
		{
			CheckObject(value);
			innerList.Insert(index, value);
		}

		void System.Collections.IList.Remove(object value)
		{
			innerList.Remove(value);
		}

		/// <summary>
		/// <para>Removes the first occurrence of a specified <see cref="IxviTec.Client.Eeprom.VoltageSourceEntry"/> from the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>.</para>
		/// </summary>
		/// <param name="value">The object to remove from the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>. The value can be a null reference.</param>
		/// <exception cref="T:System.NotSupportedException">The collection is not writable.</exception>
		public void Remove(VoltageSourceEntry value)
		{
			// Removes the first entry that is equal by value, which may be a different instance
			// from the argument.
			innerList.Remove(value);
		}

		void System.Collections.IList.RemoveAt(int index)
		{
			innerList.RemoveAt(index);
		}

		/// <summary>
		/// <para>Copies the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> to the specified array, starting at the specified index in the array</para>
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>.</param>
		/// <param name="index">The zero-based index in array array at which copying begins.</param>
		/// <exception cref="T:System.ArgumentNullException">array is a null reference.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">index is less than zero.</exception>
		/// <exception cref="T:System.ArgumentException">array is multidimensional; or index is equal to or greater than the length of array; or the number of elements in the source <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> greater than the available space from index to the end of the destination array; or the type specified in the source <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/> cannot be cast automatically to the type of the destination array.</exception>
		public void CopyTo(System.Array array, int index)
		{
			innerList.CopyTo(array, index);
		}

		/// <summary>
		/// <para>Returns an enumerator that can iterate through the <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>.</para>
		/// </summary>
		/// <returns>An enumerator for the entire <see cref="T:IxviTec.Client.Eeprom.VoltageSourceEntryCollection"/>.</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// Enumeration holds no lock, and changes during it make the enumerator throw
			// InvalidOperationException.
			return innerList.GetEnumerator();
		}

		/// <summary>
		/// Guards both the typed and the IList write paths. This keeps the inner list to non-null
		/// VoltageSourceEntry objects, which FindById and the indexer cast to.
		/// </summary>
		private static void CheckObject(object value)
		{
			if (value == null)
			{
				throw new System.ArgumentNullException("value");
			}

			if (!(value is VoltageSourceEntry))
			{
				throw new System.ArgumentException("Value must be of type IxviTec.Client.VoltageSourceEntry.");
			}
		}
	}
}
