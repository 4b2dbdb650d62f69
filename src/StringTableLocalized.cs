/*
 * Walks an object's public fields by reflection. It replaces each string field marked Localized,
 * and each element of a marked string array, with its StringTable text. Elements of reference-type
 * arrays and non-null fields of Serializable types are visited recursively. Values are overwritten
 * in place, so a second pass would look up the texts as identifiers, and missing ones become
 * <identifier>.
 */
using UnityEngine;
using System;
using System.Reflection;

public class Localized : Attribute
{
}


public class StringTableLocalized
{
	public static void LookupClassStrings( object obj )
	{
		FieldInfo[] fields = obj.GetType().GetFields();

		foreach( FieldInfo field in fields )
		{
			if( field.FieldType == typeof( string ) ){
				if( field.IsDefined( typeof( Localized ), false ) ){
					string text = StringTable.GetEntry( field.GetValue( obj ) as string );
					field.SetValue( obj, text );
				}
			} else if( field.FieldType.IsArray ){
				Array	arr	=	field.GetValue( obj ) as Array;
				Type elementType = field.FieldType.GetElementType();
				if( arr == null ) continue;
					
				if( elementType == typeof(string) && field.IsDefined( typeof( Localized ), false ) ){
					for (int i = 0; i < arr.GetLength(0); i++)
					{
						string text	 = StringTable.GetEntry( arr.GetValue(i) as string);
						arr.SetValue(text, i);
					}
				}
				else if( !elementType.IsValueType ){
					//assume it's a class or struct, and we can recursively look it up
					for (int i = 0; i < arr.GetLength(0); i++)
					{
						if( arr.GetValue( i) != null ) LookupClassStrings( arr.GetValue( i) ); 
					}
				}
			}
			else if( !field.FieldType.IsPrimitive && field.FieldType.IsDefined( typeof( SerializableAttribute ), true ) && field.GetValue( obj ) != null ){
				LookupClassStrings( field.GetValue( obj) );
			}
		}
	}
}
