/*
 * Wraps an int so that it is stored with redundant copies and checked when read, and adds a small
 * null-to-bool helper. Each SecureInt keeps the value, a random number, their sum, the value as
 * text, and an encrypted string of the value and random digits. isValid compares these copies.
 * GetValue falls back to the encrypted string when they disagree, and throws SecureIntException
 * when that also fails. Instances never change: arithmetic and increment operators build a new
 * SecureInt from GetValue results. Equality and relational operators read the raw value only after
 * both sides pass isValid.
 */
using System;
using UnityExtensions;
using UnityEngine;

public class Nullable
{
	public Nullable(){}
	/// <summary>
	/// Lets a Nullable reference serve directly as a condition: any non-null instance is true, and
	/// null is false.
	/// </summary>
	public static implicit operator bool(Nullable o)
	{
		return o != null;
	}
}

[Serializable]
public class SecureInt : IComparable, IComparable<SecureInt>
{
	private readonly int value;
	/// <summary>
	/// randomValue comes from Random.Next, so it is a non-negative int. checkValue adds it to value
	/// in long arithmetic, so the sum cannot overflow.
	/// </summary>
	private int randomValue;
	private long checkValue;
	private string valueString;
	private string hashedString;
	
	public SecureInt(int value)
	{
		this.value = value;
		
		System.Random random = new System.Random(DateTime.Now.Millisecond);
		randomValue = random.Next();
		checkValue = (long)randomValue + value;
		valueString = value.ToString();
		// For value 42 and randomValue 1234, the text passed to Encrypt is "421234".
		hashedString = (valueString + randomValue.ToString()).Encrypt(); 
	}

	private bool isValid()
	{
		// The instance is valid only while checkValue minus randomValue still equals value and
		// value still prints as valueString. Changing any single one of those four fields makes
		// this false.
		if (checkValue - randomValue != value || !value.ToString().Equals(valueString))
		{
			return false;
		}
		return true;
	}
	
	private int retrieveOriginalValue()
	{
		string decryptedString = hashedString.Decrypt();
		// Relies on Decrypt giving back the joined text. With "421234" and randomValue 1234, the
		// last four characters match and the leading "42" is parsed. On a mismatch the method
		// throws.
		string trimmedString = decryptedString.Substring(decryptedString.Length - randomValue.ToString().Length);
		if (randomValue.ToString().Equals(trimmedString))
		{
			return Convert.ToInt32(decryptedString.Substring(0, decryptedString.Length - randomValue.ToString().Length));
		}
		
		throw new SecureIntException("Tampered SecureInt. Unable to retrieve original value.");
	}
	
	public int GetValue()
	{
		if (isValid())
		{
			return value;
		}
		
		return retrieveOriginalValue();
	}
	
	public override bool Equals(object obj)
	{
		SecureInt u = obj as SecureInt;
		
		if ((System.Object)u == null)
		{
			return false;
		}
		
		if (!isValid() || !u.isValid())
		{
			return false;
		}
		
		return value == u.value;
	}
	
	public bool Equals(SecureInt other)
	{
		if (ReferenceEquals(other, null))
		{
			return false;
		}
		
		if (!isValid() || !other.isValid())
		{
			return false;
		}
		
		return value == other.value;
	}
	
	/// <summary>
	/// Compares raw fields without calling isValid. Null or an object of another type returns 1.
	/// </summary>
	public int CompareTo(object obj)
	{
		if (obj == null)
		{
			return 1;
		}

		SecureInt otherUInt = obj as SecureInt;
		
		if ((System.Object)otherUInt == null)
		{
			return 1;
		}
		
		if (obj is SecureInt)
		{
			if (value < otherUInt.value)
			{
				return -1;
			}
			else
			{
				if (value > otherUInt.value)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}
		else
		{
			throw new ArgumentException("Argument must be SecureInt");
		}
	}

	public int CompareTo(SecureInt other)
	{
		if (ReferenceEquals(other, null))
		{
			return 1;
		}
		
		if (value < other.value)
		{
			return -1;
		}
		else
		{
			if (value > other.value)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}
	
	public override int GetHashCode()
	{
		return value;
	}

	public override string ToString()
	{
		// An instance that fails its check prints as an empty string instead of the stored number.
		if (isValid())
		{
			return value.ToString();
		}
		return String.Empty;
	}

	public static implicit operator SecureInt(int integer)
	{
		return new SecureInt(integer);
	}
	
	public static implicit operator int(SecureInt integer)
	{
		// A null SecureInt converts to 0.
		if (ReferenceEquals(integer , null)) return 0; 
		return integer.GetValue();
	}
	
	public static SecureInt operator ++(SecureInt integer)
	{
		// The operand is never modified: x++ rebinds x to a new instance with a fresh random
		// number.
		return new SecureInt(integer.GetValue() + 1);
	}
	
	public static SecureInt operator --(SecureInt integer)
	{
		return new SecureInt(integer.GetValue() - 1);
	}
	
	public static SecureInt operator -(SecureInt integer)
	{
		return new SecureInt(-integer.GetValue());
	}
	
	public static SecureInt operator +(SecureInt one, SecureInt two)
	{
		return new SecureInt(one.GetValue() + two.GetValue());
	}
	
	public static SecureInt operator -(SecureInt one, SecureInt two)
	{
		return new SecureInt(one.GetValue() - two.GetValue());
	}
	
	public static SecureInt operator *(SecureInt one, SecureInt two)
	{
		return new SecureInt(one.GetValue() * two.GetValue());
	}
	
	public static SecureInt operator /(SecureInt one, SecureInt two)
	{
		// Dividing by zero, or taking the remainder by zero, throws DivideByZeroException here and
		// in the int overloads.
		return new SecureInt(one.GetValue() / two.GetValue());
	}
	
	public static SecureInt operator %(SecureInt one, SecureInt two)
	{
		return new SecureInt(one.GetValue() % two.GetValue());
	}
	
	public static bool operator ==(SecureInt one, SecureInt two)
	{
		if (ReferenceEquals(one, null)) return ReferenceEquals(two, null);
		if (ReferenceEquals(two, null)) return false ; 
		// If either side fails its check, this returns false and != returns true, so a tampered
		// value equals nothing.
		if (one.isValid() && two.isValid())
		{
			return one.value == two.value;
		}
		return false;
	}
	
	public static bool operator !=(SecureInt one, SecureInt two)
	{
		if (ReferenceEquals(one, null)) return !ReferenceEquals(two, null);
		if (ReferenceEquals(two, null)) return true ; 
		if (one.isValid() && two.isValid())
		{
			return one.value != two.value;
		}
		return true;
	}
	
	public static bool operator >=(SecureInt one, SecureInt two)
	{
		if (one.isValid() && two.isValid())
		{
			return one.value >= two.value;
		}
		return false;
	}

	public static bool operator <=(SecureInt one, SecureInt two)
	{
		if (one.isValid() && two.isValid())
		{
			return one.value <= two.value;
		}
		return false;
	}

	public static bool operator >(SecureInt one, SecureInt two)
	{
		if (one.isValid() && two.isValid())
		{
			return one.value > two.value;
		}
		return false;
	}

	public static bool operator <(SecureInt one, SecureInt two)
	{
		if (one.isValid() && two.isValid())
		{
			return one.value < two.value;
		}
		return false;
	}

	public static SecureInt operator +(SecureInt one, int two)
	{
		return new SecureInt(one.GetValue() + two);
	}
	
	public static SecureInt operator -(SecureInt one, int two)
	{
		return new SecureInt(one.GetValue() - two);
	}
	
	public static SecureInt operator *(SecureInt one, int two)
	{
		return new SecureInt(one.GetValue() * two);
	}
	
	public static SecureInt operator /(SecureInt one, int two)
	{
		return new SecureInt(one.GetValue() / two);
	}
	
	public static SecureInt operator %(SecureInt one, int two)
	{
		return new SecureInt(one.GetValue() % two);
	}
	
	public static bool operator ==(SecureInt one, int two)
	{
		// The int overloads call isValid on the left operand, so a null SecureInt throws. A failed
		// check makes every comparison false except !=.
		if (one.isValid())
		{
			return one.value == two;
		}
		return false;
	}
	
	public static bool operator !=(SecureInt one, int two)
	{
		if (one.isValid())
		{
			return one.value != two;
		}
		return true;
	}
	
	public static bool operator >=(SecureInt one, int two)
	{
		if (one.isValid())
		{
			return one.value >= two;
		}
		return false;
	}

	public static bool operator <=(SecureInt one, int two)
	{
		if (one.isValid())
		{
			return one.value <= two;
		}
		return false;
	}

	public static bool operator >(SecureInt one, int two)
	{
		if (one.isValid())
		{
			return one.value > two;
		}
		return false;
	}

	public static bool operator <(SecureInt one, int two)
	{
		if (one.isValid())
		{
			return one.value < two;
		}
		return false;
	}
}

public class SecureIntException : Exception
{
	public SecureIntException() {}
    public SecureIntException(string message) : base(message) {}
	public SecureIntException(string message, Exception inner) : base(message, inner) {}
}
