/*
 * Keeps a uint together with a random number, their sum in ulong, its text, and an encrypted
 * string of the value and random digits, and checks these copies when it is read. GetValue returns
 * the plain value when isValid agrees. Otherwise it recovers the value from the encrypted string
 * and throws SecureUIntException if that fails. Each arithmetic operator returns a new instance,
 * and equality and relational operators first need both sides to pass isValid. Unlike SecureInt,
 * it has no unary minus, and a failed check makes != false as well as ==.
 */
using System;
using UnityExtensions;
using UnityEngine;

[Serializable]
public class SecureUInt : IComparable, IComparable<SecureUInt>
{
	private readonly uint value;
	private uint randomValue;
	private ulong checkValue;
	private string valueString;
	private string hashedString;
	
	public SecureUInt(uint value)
	{
		this.value = value;
		
		System.Random random = new System.Random(DateTime.Now.Millisecond);
		// Random.Next is never negative, so the cast to uint keeps the number. Adding in ulong
		// keeps checkValue from wrapping, even when value is uint.MaxValue.
		randomValue = (uint)random.Next();
		checkValue = (ulong)randomValue + value;
		valueString = value.ToString();
		hashedString = (valueString + randomValue.ToString()).Encrypt();
	}
	
	private bool isValid()
	{
		// ulong minus uint stays in ulong, so the subtraction gives back value exactly while the
		// fields are unchanged.
		if (checkValue - randomValue != value || !value.ToString().Equals(valueString))
		{
			return false;
		}
		return true;
	}
	
	private uint retrieveOriginalValue()
	{
		string decryptedString = hashedString.Decrypt();
		// Splits off as many trailing characters as randomValue has digits. For example,
		// "71000555" with randomValue 555 leaves "71000", which is parsed as 71000.
		string trimmedString = decryptedString.Substring(decryptedString.Length - randomValue.ToString().Length);
		if (randomValue.ToString().Equals(trimmedString))
		{
			// ToUInt32 throws if the remaining text is not a number within uint range.
			return Convert.ToUInt32(decryptedString.Substring(0, decryptedString.Length - randomValue.ToString().Length));
		}
		
		throw new SecureUIntException("Tampered SecureUInt. Unable to retrieve original value.");
	}
	
	public uint GetValue()
	{
		if (isValid())
		{
			return value;
		}
		
		return retrieveOriginalValue();
	}
	
	public override bool Equals(object obj)
	{
		SecureUInt u = obj as SecureUInt;
		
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
	
	public bool Equals(SecureUInt other)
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
		
		SecureUInt otherUInt = obj as SecureUInt;
		
		if ((System.Object)otherUInt == null)
		{
			return 1;
		}
		
		if (obj is SecureUInt)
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
			throw new ArgumentException("Argument must be SecureUInt");
		}
	}
	
	public int CompareTo(SecureUInt other)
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
		// In an unchecked context, values above int.MaxValue become negative hash codes; for
		// example, uint.MaxValue gives -1.
		return (int)value;
	}
	
	public override string ToString()
	{
		if (isValid())
		{
			return value.ToString();
		}
		return String.Empty;
	}
	
	public static implicit operator SecureUInt(uint integer)
	{
		return new SecureUInt(integer);
	}
	
	public static implicit operator uint(SecureUInt integer)
	{
		// There is no null check here: converting a null SecureUInt throws NullReferenceException,
		// where SecureInt returns 0.
		return integer.GetValue();
	}
	
	public static SecureUInt operator ++(SecureUInt integer)
	{
		return new SecureUInt(integer.GetValue() + 1);
	}
	
	public static SecureUInt operator --(SecureUInt integer)
	{
		// Decrementing zero, or subtracting a larger number, goes below zero in uint arithmetic.
		return new SecureUInt(integer.GetValue() - 1);
	}
	
	public static SecureUInt operator +(SecureUInt one, SecureUInt two)
	{
		return new SecureUInt(one.GetValue() + two.GetValue());
	}
	
	public static SecureUInt operator -(SecureUInt one, SecureUInt two)
	{
		return new SecureUInt(one.GetValue() - two.GetValue());
	}
	
	public static SecureUInt operator *(SecureUInt one, SecureUInt two)
	{
		return new SecureUInt(one.GetValue() * two.GetValue());
	}
	
	public static SecureUInt operator /(SecureUInt one, SecureUInt two)
	{
		return new SecureUInt(one.GetValue() / two.GetValue());
	}
	
	public static SecureUInt operator %(SecureUInt one, SecureUInt two)
	{
		return new SecureUInt(one.GetValue() % two.GetValue());
	}
	
	public static bool operator ==(SecureUInt one, SecureUInt two)
	{
		// Two nulls are equal and one null against a non-null is not. Otherwise both sides must
		// pass isValid.
		if (ReferenceEquals(one, null) || ReferenceEquals(two, null)) return ReferenceEquals(one, two) ; 
		if (one.isValid() && two.isValid())
		{
			return one.value == two.value;
		}
		return false;
	}
	
	public static bool operator !=(SecureUInt one, SecureUInt two)
	{
		if (ReferenceEquals(one, null) || ReferenceEquals(two, null)) return !ReferenceEquals(one, two) ; 
		if (one.isValid() && two.isValid())
		{
			return one.value != two.value;
		}
		// If either side fails its check, != also returns false, so a tampered instance is neither
		// equal nor unequal.
		return false;
	}
	
	public static bool operator >=(SecureUInt one, SecureUInt two)
	{
		if (one.isValid() && two.isValid())
		{
			return one.value >= two.value;
		}
		return false;
	}
	
	public static bool operator <=(SecureUInt one, SecureUInt two)
	{
		if (one.isValid() && two.isValid())
		{
			return one.value <= two.value;
		}
		return false;
	}
	
	public static bool operator >(SecureUInt one, SecureUInt two)
	{
		if (one.isValid() && two.isValid())
		{
			return one.value > two.value;
		}
		return false;
	}
	
	public static bool operator <(SecureUInt one, SecureUInt two)
	{
		if (one.isValid() && two.isValid())
		{
			return one.value < two.value;
		}
		return false;
	}
	
	public static SecureUInt operator +(SecureUInt one, uint two)
	{
		return new SecureUInt(one.GetValue() + two);
	}
	
	public static SecureUInt operator -(SecureUInt one, uint two)
	{
		return new SecureUInt(one.GetValue() - two);
	}
	
	public static SecureUInt operator *(SecureUInt one, uint two)
	{
		return new SecureUInt(one.GetValue() * two);
	}
	
	public static SecureUInt operator /(SecureUInt one, uint two)
	{
		return new SecureUInt(one.GetValue() / two);
	}
	
	public static SecureUInt operator %(SecureUInt one, uint two)
	{
		return new SecureUInt(one.GetValue() % two);
	}
	
	public static bool operator ==(SecureUInt one, uint two)
	{
		// The uint overloads call isValid on the left operand, so a null SecureUInt throws. A
		// failed check makes all six comparisons false.
		if (one.isValid())
		{
			return one.value == two;
		}
		return false;
	}
	
	public static bool operator !=(SecureUInt one, uint two)
	{
		if (one.isValid())
		{
			return one.value != two;
		}
		return false;
	}
	
	public static bool operator >=(SecureUInt one, uint two)
	{
		if (one.isValid())
		{
			return one.value >= two;
		}
		return false;
	}
	
	public static bool operator <=(SecureUInt one, uint two)
	{
		if (one.isValid())
		{
			return one.value <= two;
		}
		return false;
	}
	
	public static bool operator >(SecureUInt one, uint two)
	{
		if (one.isValid())
		{
			return one.value > two;
		}
		return false;
	}

	public static bool operator <(SecureUInt one, uint two)
	{
		if (one.isValid())
		{
			return one.value < two;
		}
		return false;
	}
}

public class SecureUIntException : Exception
{
	public SecureUIntException() {}
    public SecureUIntException(string message) : base(message) {}
	public SecureUIntException(string message, Exception inner) : base(message, inner) {}
}
