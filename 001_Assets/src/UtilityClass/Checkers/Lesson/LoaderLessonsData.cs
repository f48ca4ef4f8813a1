/*
 * Downloads all lessons page by page with PUT requests and accumulates them in the data list. It
 * asks for another page until one comes back shorter than limitPerRequest. Then it passes the
 * whole list once to the callback stored by GetLessons. Offset and data are not reset between
 * calls, so reusing an instance continues from the previous offset.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UtilityClass.Checkers.Lesson
{
	public class LoaderLessonsData
	{
		private const string GET_ALL_LESSONS_IN_WORLD = "/game/lessons/new";

		/// <summary>
		/// Not sent with the request; it only steps the offset and decides whether a page was full.
		/// </summary>
		private int limitPerRequest = 99;
		private long requestOffset;
		private List<LessonResponseData> data = new List<LessonResponseData>();
		private Action<IEnumerable<LessonResponseData>> onDone;

		public void GetLessons(Action<IEnumerable<LessonResponseData>> onDone)
		{
			this.onDone = onDone;
			GetAllLessonsInWorld(GetRequest(), ProcessDownloadLessons);
			// The offset advances right after sending, so the request built in the callback
			// already uses the next offset.
			MoveRequestOffset();
		}

		private void GetAllLessonsInWorld(ModeratorSearchRequest request, Action<List<LessonResponseData>> callback)
		{
			Statistics.statistics.SendInThreadPoolWithCustomParsing(
				new Statistics.ApiCall<BaseResponse<List<LessonResponseData>>>(GET_ALL_LESSONS_IN_WORLD, Statistics.HttpMethod.PUT, JsonUtility.ToJson(request),
					(response) => { callback?.Invoke(response.data); }), (resp) => BaseResponse<List<LessonResponseData>>.WrapOk(ParseLessonsResponseList(resp)));
		}

		private void ProcessDownloadLessons(List<LessonResponseData> data)
		{
			// Example: 99 lessons ask for one more page; if that page is empty or shorter, onDone
			// fires with every lesson gathered.
			bool moveNext = data.Count >= limitPerRequest;
			this.data.AddRange(data);

			if (!moveNext)
			{
				onDone(this.data);
				return;
			}

			GetAllLessonsInWorld(GetRequest(), ProcessDownloadLessons);
			MoveRequestOffset();
		}

		private ModeratorSearchRequest GetRequest() => ModeratorSearchRequest.AllLessonsSearchRequest(true, requestOffset);

		private void MoveRequestOffset()
		{
			requestOffset += limitPerRequest;
		}

		private static List<LessonResponseData> ParseLessonsResponseList(string json)
		{
			// A body that deserializes to null gives an empty list, which ends paging.
			JArray array = (JArray)JsonConvert.DeserializeObject(json);
			if (array != null) return array.Select(lessonResponse => new LessonResponseData(lessonResponse)).ToList();

			return new List<LessonResponseData>();
		}
	}
}
