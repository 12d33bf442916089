/*
 * Sends tracking events through the EventClient passed to Init. It sends custom events whose JSON
 * payload is built by reflecting over the public fields of an event-args type, plus context
 * start/stop and localization events. Init must run first: it creates the reflection cache and
 * stores the client, and until then every sending method returns early because the client is null.
 * Field lists are cached per type. Fields holding an IDNAEventSubStruct are flattened into the
 * same JSON object under keys prefixed by the field's name, and those prefixed keys are cached per
 * prefix for reuse.
 */
using System.Collections.Generic;
using System.Reflection;
using Rendavio.Online;
using SimpleJSON;
using UbiServices;
using UnityEngine;
using System;

namespace DNA
{
	public static partial class DNATrackingManager
	{
		/// <summary>
		/// Marks a public field to leave out of the JSON payload; the check passes inherit true
		/// when a type's field list is built.
		/// </summary>
		public class IgnoreFieldAttribute : Attribute {}
		

		/// <summary>
		/// Stays null until Init, and each sending method returns without work while it is null.
		/// </summary>
		static private EventClient usTracking = null;
		
		
		public interface IDNAEventArgs
		{	
			string Name { get; }
		}

		/// <summary>
		/// Replaces the cache with an empty one, so calling Init again discards every cached field
		/// list.
		/// </summary>
		public static void Init(UbiServices.EventClient eventClient)
		{
			reflectionCache = new Dictionary<Type, EventInfoCache>();
			usTracking = eventClient;
		}
			
		/// <summary>
		/// Bool, string, int, float and double keep their JSON type, and null becomes an empty
		/// string. Any other value is written as its ToString text, so a long 5 becomes the string
		/// "5" and an enum becomes its name.
		/// </summary>
		static private void AddVar(JSONClass jsonData, string key, object value)
		{
			if (value is bool)
			{
				jsonData.Add(key, new JSONData((bool)(value)));
			}
			else if (value is string)
			{
				jsonData.Add(key, new JSONData((string)(value)));
			}
			else if (value is int)
			{
				jsonData.Add(key, new JSONData((int)(value)));
			}
			else if (value is float)
			{
				jsonData.Add(key, new JSONData((float)(value)));
			}
			else if (value is double)
			{
				jsonData.Add(key, new JSONData((double)(value)));
			}
			else if (value == null)
			{
				jsonData.Add(key, new JSONData(string.Empty));
			}
			else
			{
				jsonData.Add(key, new JSONData(value.ToString()));
			}
		}

		/// <summary>
		/// Holds a type's non-ignored public fields and, for each prefix, an array of prefixed key
		/// names in the same index order as fields.
		/// </summary>
		class EventInfoCache
		{
			internal List<FieldInfo> fields;
			public Dictionary<string, string[]> constructedFieldNames = new Dictionary<string, string[]>();
		}

		static Dictionary<Type, EventInfoCache> reflectionCache;

		
		/// <summary>
		/// The field list comes from typeof(EventArgs_T), the generic argument, so calling with
		/// IDNAEventArgs itself reflects over an interface with no fields and sends an empty
		/// payload. The name and JSON wrappers are disposed after pushEvent returns.
		/// </summary>
		public static void GenericCustomEventHandler<EventArgs_T>(EventArgs_T args) where EventArgs_T : IDNAEventArgs
		{
			if (usTracking == null)
			{
				return;
			}
			
			EventInfoCache reflectionInfo = null;
			Type argsType = typeof(EventArgs_T);
			reflectionInfo = GetReflectionInfoFromDataType( argsType );

			JSONClass jsonData = new JSONClass();
			AddVarsFromsReflectionFields(args, reflectionInfo, jsonData);

			string jsonString = JSONNoGarbage.ToJson( jsonData );

			UbiServices.String name		= new UbiServices.String( args.Name );
			UbiServices.Json jsonObject					= new UbiServices.Json( jsonString );
			UbiServices.EventInfoCustom eventInfo		= new UbiServices.EventInfoCustom( name, jsonObject );
			usTracking.pushEvent( eventInfo );

			name.Dispose();
			jsonObject.Dispose();
		}

		/// <summary>
		/// Builds the list from GetFields(), which returns public fields only, so private data
		/// never reaches the payload.
		/// </summary>
		private static EventInfoCache GetReflectionInfoFromDataType( Type argsType )
		{
			EventInfoCache reflectionInfo;
			if ( !reflectionCache.ContainsKey( argsType ) )
			{
				// Build list of valid fields and cache
				reflectionInfo = new EventInfoCache();
				FieldInfo[] fieldInfoArgsType = argsType.GetFields();
				reflectionInfo.fields = new List<FieldInfo>( fieldInfoArgsType.Length );
				foreach( FieldInfo fieldInfo in fieldInfoArgsType )
				{
					if( fieldInfo.GetCustomAttributes( typeof( IgnoreFieldAttribute ), true ).Length == 0 )
					{
						reflectionInfo.fields.Add( fieldInfo );
					}
				}
				reflectionCache[ argsType ] = reflectionInfo;
			}
			else
			{
				reflectionInfo = reflectionCache[ argsType ];
			}
			return reflectionInfo;
		}

		/// <summary>
		/// With a prefix, keys are prefix plus field name with no separator: a sub-struct field
		/// "pos" with fields "x" and "y" yields "posx" and "posy". Each prefixed name is built once
		/// and then read from the cache.
		/// </summary>
		private static void AddVarsFromsReflectionFields<T>( T obj, EventInfoCache reflectionInfo, JSONClass jsonData, string prefix = null )
		{
			bool usePrefix = !string.IsNullOrEmpty(prefix);
			if(usePrefix && !reflectionInfo.constructedFieldNames.ContainsKey(prefix))
			{
				reflectionInfo.constructedFieldNames.Add(prefix, new string[reflectionInfo.fields.Count]);
			}
			
			for( int i = 0; i < reflectionInfo.fields.Count; i++ )
			{
				FieldInfo fieldInfo = reflectionInfo.fields[i];
				string fieldName = fieldInfo.Name;
				if(usePrefix)
				{
					if( string.IsNullOrEmpty( reflectionInfo.constructedFieldNames[ prefix ][ i ] ) )
					{
						reflectionInfo.constructedFieldNames[ prefix ][ i ] = prefix + fieldName;
					}
					fieldName = reflectionInfo.constructedFieldNames[ prefix ][ i ];
				}
				object fieldValue = fieldInfo.GetValue( obj );
				// The test is on the runtime value, so a null field goes to AddVar as an empty
				// string. The recursion uses the field's plain name as prefix, so for outer field
				// "a" holding struct "b" holding "c" the key is "bc".
				if(fieldValue is IDNAEventSubStruct)
				{
					// Not super safe to box, but it's just for the time being
					AddVarsFromsReflectionFields( fieldValue, GetReflectionInfoFromDataType(fieldInfo.FieldType), jsonData, fieldInfo.Name );
				}
				else
				{
					AddVar(jsonData, fieldName, fieldValue);
				}
				
			}
		}

		/// <summary>
		/// Both branches use the same type and name strings; StartContextEvent and StopContextEvent
		/// are the public entry points.
		/// </summary>
		private static void ContextEvent(bool start, string contextType, string contextName)
		{
			if (usTracking == null)
			{
				return;
			}
			
			UbiServices.String sContextType              = new UbiServices.String( contextType );
			UbiServices.String sContextName              = new UbiServices.String( contextName );
			EventInfoBase contextEventInfo = null;
			if ( start )
			{
				contextEventInfo = new EventInfoContextStart( sContextType, sContextName );
			}
			else
			{
				contextEventInfo = new EventInfoContextStop( sContextType, sContextName );
			}

			usTracking.pushEvent( contextEventInfo );
			sContextType.Dispose();
			sContextName.Dispose();
		}
		
		public static void StartContextEvent( string contextType, string contextName)
		{
			ContextEvent(true, contextType, contextName);
		}
		
		public static void StopContextEvent( string contextType, string contextName)
		{
			ContextEvent(false, contextType, contextName);
		}
		
		/// <summary>
		/// Takes no parameters and reports fixed values: English audio and text, unknown display
		/// language, subtitles active.
		/// </summary>
		public static void LocalizationEvent()
		{	
			if (usTracking == null)
			{
				return;
			}
			
			EventInfoGameLocalization eventInfo = new EventInfoGameLocalization(
				LanguageId.Enum.EN, // game_language - audio
				LanguageId.Enum.EN, // game_language - text
				LanguageId.Enum.UNKNOWN, // display_language
				SubtitlesActivation.Enum.ACTIVE);			
			usTracking.pushEvent( eventInfo );
		}
	}
}
