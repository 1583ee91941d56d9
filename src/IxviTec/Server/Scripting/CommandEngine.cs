using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Globalization;
using System.ComponentModel;

using IxviTec.Client;

namespace IxviTec.Server.Scripting
{
	/// <summary>
	/// Maps command paths to the target's methods marked with CommandScriptingAttribute and invokes
	/// them by reflection. Overloads under one path are told apart only by parameter count.
	/// </summary>
	internal class CommandEngine
	{
		private object target;
		private IDictionary<string, MethodItem> lookupTable;

		public CommandEngine(object target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			this.target = target;

			// Instantiate lookuptable comparer ignoring cases.
			lookupTable = new Dictionary<string, MethodItem>(StringComparer.InvariantCultureIgnoreCase);

			CreateLookupTable();
		}

		/// <summary>
		/// Resolution depends on the transaction flag. With it set, only methods whose last
		/// parameter is ITransaction and that take one more parameter than the command match.
		/// </summary>
		public bool HandlesCommand(ScriptingCommand command, bool needsTransactionParam)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}

			return (FindMethod(command, needsTransactionParam) != null);
		}

		public string ExecuteCommand(ScriptingCommand command, ITransaction transaction)
		{
			// The transaction flag passed here must match the one given to HandlesCommand, or a
			// different overload, or none, may be found.
			MethodItem item = FindMethod(command, transaction != null);

			// This should never occur, since we checked before if we can execute command.
			if (item == null)
			{
				throw new SibScriptingException("Unknown command.");
			}

			// Check if command is query but method has return type void.
			if (command.IsQuery && item.ReturnType.Equals(typeof(void)))
			{
				throw new SibScriptingException("This method has void as return type.");
			}

			// Okay, so try to execute command via reflection.
			object retVal = InvokeMethod(command, item, transaction);

			// If this is a query, format the retrun value and return as string.
			if (command.IsQuery)
			{
				return FormatReturnValue(retVal, command.FormatSpecifier);
			}

			// Otherwise, return null.
			return null;
		}

		/// <summary>
		/// Inherited methods are scanned too, since the attribute is looked up with inherit set to
		/// true. A method listed with two attributes would be skipped, but AllowMultiple=false
		/// rules that out.
		/// </summary>
		private void CreateLookupTable()
		{
			BindingFlags flags = BindingFlags.Instance |
								 BindingFlags.Public |
								 BindingFlags.NonPublic;

			// Iterate through all instance methods of the target object.
			foreach (MethodInfo info in target.GetType().GetMethods(flags))
			{
				// Check if the method is decorated with the CommandScriptingAttribute.
				object[] attribs = info.GetCustomAttributes(typeof(CommandScriptingAttribute), true);

				// Found it...add method and command name to lookup table.
				if (attribs.Length == 1)
				{
					AddMethod(((CommandScriptingAttribute) attribs[0]).CommandName, info);
				}
			}
		}

		/// <summary>
		/// Methods sharing a command path form a chain through Next, in reflection order. Two
		/// methods on one path with the same parameter count and both with or both without a
		/// transaction parameter throw, even if their types differ, because lookup compares only
		/// these.
		/// </summary>
		private void AddMethod(string commandPath, MethodInfo methodInfo)
		{
			MethodItem newItem = new MethodItem();
			newItem.Method = methodInfo;
			newItem.ReturnType = methodInfo.ReturnType;
			newItem.Parameters = methodInfo.GetParameters();
			// Only the last parameter can be the transaction. InvokeMethod writes the transaction
			// into the last slot of the argument array.
			newItem.HasTransactionParameter = newItem.Parameters.Length > 0
											  && newItem.Parameters[newItem.Parameters.Length-1].ParameterType.Equals(typeof(ITransaction));

			MethodItem duplicateCandidate;
			if (lookupTable.TryGetValue(commandPath, out duplicateCandidate))
			{
				// Same command name...check if same number of parameters.
				while (duplicateCandidate != null)
				{
					// Compare number of parameters and the transaction parameter.
					if (newItem.Parameters.Length == duplicateCandidate.Parameters.Length
						&& newItem.HasTransactionParameter == duplicateCandidate.HasTransactionParameter)
					{
						throw new SibScriptingException("One or more methods have the same signature.");
					}
					if (duplicateCandidate.Next == null)
					{
						// Reached the end of the collision chain.
						duplicateCandidate.Next = newItem;
						break;
					}
					duplicateCandidate = duplicateCandidate.Next;
				}
			}
			else
			{
				// New command path...just add to lookuptable.
				lookupTable[commandPath] = newItem;
			}
		}

		private MethodItem FindMethod(ScriptingCommand command, bool needsTransactionParam)
		{
			MethodItem foundItem;
			// The dictionary ignores case, so "MEAS:VOLT" and "meas:volt" find the same chain. A
			// miss leaves foundItem null and the loop is skipped.
			lookupTable.TryGetValue(command.CompoundCommandPath, out foundItem);
			while (foundItem != null && !IsMatch(command, foundItem, needsTransactionParam))
			{
				foundItem = foundItem.Next;
			}

			return foundItem;
		}

		private static bool IsMatch(ScriptingCommand command, MethodItem item, bool needsTransactionParam)
		{
			if (needsTransactionParam)
			{
				// Compare with number of parameters of method increased by 1 for transaction
				// and a "true" HasTransactionParameter to match.
				return ((command.Parameters.Count + 1) == item.Parameters.Length && item.HasTransactionParameter);
			}
			
			// Compare number of parameters of a method without transaction parameter.
			return (command.Parameters.Count == item.Parameters.Length && !item.HasTransactionParameter);
		}

		private object InvokeMethod(ScriptingCommand command, MethodItem item, ITransaction transaction)
		{
			// Prepare invokation flags and args.
			BindingFlags flags = BindingFlags.Instance |
								 BindingFlags.Public |
								 BindingFlags.NonPublic |
								 BindingFlags.InvokeMethod;

			// The array is sized by the method, so with a transaction present the last slot stays
			// free for it. Command parameters fill only the leading slots.
			object[] args = new object[item.Parameters.Length];

			for (int i = 0; i < command.Parameters.Count; i++)
			{
				try
				{
					// Convert single arg to correct type.
					args[i] = ConvertParameter(item.Parameters[i].ParameterType, (CommandParameter) command.Parameters[i]);
				}
				catch (Exception e)
				{
					throw new SibScriptingException("Failed to parse parameter.", e);
				}
			}

			if (transaction != null)
			{
				// Transaction does not need to be converted into correct type,
				// since we have already checked this before.
				args[args.Length - 1] = transaction;
			}

			try
			{
				// Finally, try to invoke method.
				return item.Method.Invoke(target, flags, null, args, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				throw new SibScriptingException("Failed to invoke method.", e);
			}
		}

		/// <summary>
		/// Strings are converted with the invariant culture, so "1.5" always uses a dot as the
		/// decimal separator. A type without a string converter throws, and InvokeMethod wraps that
		/// as a parse failure.
		/// </summary>
		private object ConvertParameter(Type type, CommandParameter paramValue)
		{
			if (type.IsArray)
			{
				if (!paramValue.IsArrayParameter)
				{
					throw new SibScriptingException("Array type expected, but integral parameter found.");
				}

				// Get target element type.
				Type elemType = type.GetElementType();

				// Array elements are stored as strings by the parser. They are converted one by
				// one with the element type's converter.
				Array arr = Array.CreateInstance(elemType, paramValue.ArrayValue.Count);

				// Get appropriate type converter.
				TypeConverter converter = TypeDescriptor.GetConverter(elemType);

				for (int i = 0; i < paramValue.ArrayValue.Count; i++)
				{
					// Convert single array element string to element target type.
					arr.SetValue(converter.ConvertFromInvariantString(paramValue.ArrayValue[i].ToString()), i);
				}

				return arr;
			}
			else
			{
				if (paramValue.IsArrayParameter)
				{
					throw new SibScriptingException("Integral type expected, but array parameter found.");
				}

				// Get appropriate type converter.
				TypeConverter converter = TypeDescriptor.GetConverter(type);

				return converter.ConvertFromInvariantString(paramValue.Value);
			}
		}

		/// <summary>
		/// Null gives an empty string. An array gives a braced, comma-separated list with each
		/// element passed through the format, e.g. int[]{1,2} with "{0:X}" becomes "{1,2}" and an
		/// empty array becomes "{}".
		/// </summary>
		public static string FormatReturnValue(object value, string format)
		{
			if (value == null)
			{
				return "";
			}

			// The format is a composite format string with {0} as the value, not a bare specifier
			// such as "X".
			if (format == null || format.Length == 0)
			{
				// Just get default string representation of object..
				format = "{0}";
			}

			if (value.GetType().IsArray)
			{
				Array arr = (Array) value;

				StringBuilder sb = new StringBuilder();
				sb.Append('{');

				if (arr.Length > 0)
				{
					int i;
					for (i = 0; i < arr.Length - 1; i++)
					{
						sb.AppendFormat(CultureInfo.InvariantCulture, format, arr.GetValue(i));
						sb.Append(',');
					}

					// Last item without following comma.
					sb.AppendFormat(CultureInfo.InvariantCulture, format, arr.GetValue(i));
				}

				sb.Append('}');

				return sb.ToString();
			}
			else
			{
				return String.Format(CultureInfo.InvariantCulture, format, value);
			}
		}
	}
}
