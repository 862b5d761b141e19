/*
 * Maps a key-value blackboard onto HTTP. Single keys live under Blackboard/Keys/{key} and pattern
 * groups under Blackboard/Keys/Filters/{pattern}, and each action calls the in-process
 * BlackboardService with a null gRPC call context. Items travel as DtoBlackboardExpirable, which
 * pairs a value with an expiration time. On the way in, FromDtoToProtobuf converts the JSON body
 * into a protobuf Expirable through the recursive FromJsonToProtobufValue. On the way out, the
 * service's FromProtobufToJson and Timestamp.ToDateTimeOffset reverse the conversion. A conversion
 * failure surfaces as InvalidCastException and becomes 400, and a failed single-key lookup
 * surfaces as RpcException and becomes 404.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;

using Asp.Versioning;

using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;

using Grpc.Core;

using Microsoft.AspNetCore.Mvc;

using GarmeVan.Remote.Client.Grpc.Blackboard;
using GarmeVan.Remote.Client.Monitoring;

namespace GarmeVan.Remote.Client.Controllers
{
	[ApiVersion("1.0")]
	[ApiController]
	[Route("[Controller]", Order = 1)]
	[Produces("application/json")]
	public class BlackboardController : ControllerBase
	{
		private readonly BlackboardService _service;

		public BlackboardController (BlackboardService service)
		{
			_service = service;
		}

		[HttpGet]
		[Route("Keys/{key}")]
		[ProducesResponseType (200, Type= typeof(DtoBlackboardExpirable))]
		[ProducesResponseType (400)]
		[ProducesResponseType (404)]
		public async Task<IActionResult> GetItemAsync (string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return BadRequest();
			}

			try
			{
				// Every RpcException from the lookup is answered with 404, whatever its status
				// code.
				var response = await _service.Get(new GetItemRequest() { Key = key }, default(ServerCallContext)) .ConfigureAwait(false);

				return Ok(
					new DtoBlackboardExpirable()
					{
						ExpirationTime = response.Item.ExpirationTime.ToDateTimeOffset(),
						Value = BlackboardService.FromProtobufToJson(response.Item.Value)
					});
			}
			catch (RpcException)
			{
				return NotFound();
			}
		}

		[HttpGet]
		[Route("Keys/Filters/{pattern}")]
		[ProducesResponseType (200, Type= typeof(IEnumerable <DtoBlackboardKeyValuePair>))]
		[ProducesResponseType (400)]
		[ProducesResponseType (404)]
		public async Task<IActionResult> GetAllItemsAsync (string pattern)
		{
			if (string.IsNullOrEmpty(pattern))
			{
				return BadRequest();
			}

			// The pattern is passed to the service unchanged as the key search pattern.
			var response = await _service.GetAll(new GetAllItemsRequest() { KeySearchPattern = pattern }, default(ServerCallContext)).ConfigureAwait(false);

			return Ok(
				response.Items.Select(it =>
				{
					return new DtoBlackboardKeyValuePair(it.Key)
					{
						Value = new DtoBlackboardExpirable()
						{
							ExpirationTime = it.Item.ExpirationTime.ToDateTimeOffset(),
							Value = BlackboardService.FromProtobufToJson(it.Item.Value)
						}
					};
				})
			);
		}

		[HttpPut]
		[Route("Keys/{key}")]
		[ProducesResponseType (200, Type= typeof(SetItemResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PutSetItemAsync (string key, [FromBody] DtoBlackboardExpirable item)
		{
			if (string.IsNullOrEmpty(key))
			{
				return BadRequest();
			}

			try
			{
				// The try covers both FromDtoToProtobuf and the service call, so an
				// InvalidCastException from either one becomes this 400.
				var response = await _service.Set(new SetItemRequest() { Key = key, Item = FromDtoToProtobuf(item) }, default(ServerCallContext)) .ConfigureAwait(false);
				return Ok(response);
			}
			catch (InvalidCastException)
			{
				return BadRequest("Unsupported object type. Only number, bool ans string are allowed");
			}		
		}

		[HttpPost]
		[Route("Keys/{key}")]
		[ProducesResponseType (200, Type= typeof(AddItemResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PostAddItemAsync (string key, [FromBody] DtoBlackboardExpirable item)
		{
			if (string.IsNullOrEmpty(key))
			{
				return BadRequest();
			}

			try
			{
				// Uses the same conversion and error handling as PutSetItemAsync; only the service
				// method differs, Add instead of Set.
				var response = await _service.Add(new AddItemRequest() { Key = key, Item = FromDtoToProtobuf(item) }, default(ServerCallContext)) .ConfigureAwait(false);
				return Ok(response);
			}
			catch (InvalidCastException)
			{
				return BadRequest("Unsupported object type. Only number, bool ans string are allowed");
			}
		}

		[HttpDelete]
		[Route("Keys/{key}")]
		[ProducesResponseType (200, Type= typeof(RemoveItemResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> DeleteItemAsync (string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return BadRequest();
			}

			var response = await _service.Remove(new RemoveItemRequest() { Key = key }, default(ServerCallContext)) .ConfigureAwait(false);
			return Ok(response);
		}

		[HttpDelete]
		[Route("Keys/Filters/{pattern}")]
		[ProducesResponseType (200, Type= typeof(RemoveAllItemsResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> DeleteAllItemsAsync (string pattern)
		{
			if (string.IsNullOrEmpty(pattern))
			{
				return BadRequest();
			}

			// Bulk deletion is limited to patterns under the Local.Custom. prefix:
			// "Local.Custom.Temp" passes, while "Local.Temp" gets 403 before the service is
			// called.
			if (!pattern.StartsWith("Local.Custom."))
			{
				return StatusCode(403);
			}

			var response = await _service.RemoveAll(new RemoveAllItemsRequest() { KeySearchPattern = pattern }, default(ServerCallContext)) .ConfigureAwait(false);
			return Ok(response);
		}

		#region models	

		public class DtoBlackboardExpirable
		{
			/// <summary>
			/// Typed as object so that any JSON is accepted at binding time; System.Text.Json
			/// delivers it as a JsonElement, which FromDtoToProtobuf requires.
			/// </summary>
			public object Value {get;set;}
			public DateTimeOffset ExpirationTime { get; set; }
		}

		public class DtoBlackboardKeyValuePair
		{
            public DtoBlackboardKeyValuePair (string key)
            {
                Key = key;
            }

            public string Key { get; set; }
			public DtoBlackboardExpirable Value { get; set; }
		}

		#endregion // models

		#region utilities

		private static Expirable FromDtoToProtobuf (DtoBlackboardExpirable item)
		{
			// Timestamp.FromDateTimeOffset stores the expiration as a UTC instant.
			var result = new Expirable() { ExpirationTime = Timestamp.FromDateTimeOffset(item.ExpirationTime) };

			// A missing or JSON-null Value arrives as null rather than as a JsonElement, so it is
			// rejected here with the same exception as an unsupported type.
			if (item.Value is not JsonElement jsonElement )
			{
				throw new InvalidCastException();
			}

			result.Value = FromJsonToProtobufValue(jsonElement);

			return result;
		}
		
		private static Value FromJsonToProtobufValue (JsonElement jsonElement)
		{
			switch (jsonElement.ValueKind)
			{
				case JsonValueKind.String: return Value.ForString(jsonElement.GetString());
				case JsonValueKind.Null: return Value.ForNull();
				// Protobuf numbers are doubles, so large integers lose precision: 9007199254740993
				// is stored as 9007199254740992.
				case JsonValueKind.Number:
					if (jsonElement.TryGetDouble(out var jsonDouble))
					{
						return Value.ForNumber(jsonDouble);
					}
					throw new InvalidCastException("Cannot be casted to the Protobuf Number");

				case JsonValueKind.True: return Value.ForBool(true);
				case JsonValueKind.False: return Value.ForBool(false);
				// Arrays are converted element by element through recursion, so [1, "a", null]
				// becomes a list of Number 1, String "a" and Null. One element that cannot be
				// converted fails the whole array.
				case JsonValueKind.Array:
					var list = new List<Value>(); 
					foreach (var item in jsonElement.EnumerateArray()) { list.Add (FromJsonToProtobufValue(item)); }
					return Value.ForList(list.ToArray());
				
				case JsonValueKind.Object:
					// For an object, ToString returns its raw JSON text, which the protobuf Struct
					// parser then reads back, converting all nested values in one step.
					var structJson = jsonElement.ToString();
					return Value.ForStruct(Struct.Parser.ParseJson(structJson));
				// Reached for JsonValueKind.Undefined.
				default:
					throw new InvalidCastException("Cannot be casted to the Protobuf Number");
			}
		}

		#endregion // utilities
	}
}
