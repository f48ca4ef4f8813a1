/*
 * Tracks downloadable content. It prepares loads from picture names or DLC strings, removes items
 * by speech or picture, and checks every load. It reports the loading count, progress and update
 * flags, resource keys and the DLC names still loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public interface IUploadedContentRepository
{
	int LoadingContentCount { get; }
	bool DownloadingProcessExecuting { get; }

	bool IsUpdated { get; }

	void PrepareForDownloadFromPictures(IEnumerable<string> pictures);

	void PrepareLoadConentFromDLC(string dlc);

	void AddLoadingContentByDLC(IEnumerable<string> DLCs);

	void RemoveBySpeech(string speech);

	void RemoveByPicture(string picture);

	void CheckContentLoadingAll();

	List<MongoDbData> GetResourceKeys();

	string[] GetLoadingContentDLC();
}
