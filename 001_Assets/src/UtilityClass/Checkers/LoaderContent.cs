/*
 * Fetches content for several products with one GET per product, using URL plus the product and
 * the subclass's ParseJson. Union merges the results and drops duplicates. onGetData fires once,
 * after the last response brings the counter to zero. With no products, no request is sent and the
 * callback never fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UtilityClass.Checkers
{
public abstract class LoaderContent<T>
{
	protected T[] data;
	protected StatisticsProduct[] products;
	protected Action<IEnumerable<T>> onGetData;

	protected abstract string URL { get; }

	protected abstract BaseResponse<T[]> ParseJson(string json);

	public void GetContent(Action<IEnumerable<T>> onGetData, StatisticsProduct[] products)
	{
		this.products = products;
		this.onGetData = onGetData;
		T[] dataList = new T[] { };
		int callbackCounter = products.Length;

		foreach (var product in products)
		{
			Statistics.statistics.SendInThreadPoolWithCustomParsing(
				new Statistics.ApiCall<BaseResponse<T[]>>($"{URL}{product}", Statistics.HttpMethod.GET,
					(response) =>
					{
						dataList = dataList.Union(response.data).ToArray();
						if (--callbackCounter == 0)
						{
							data = dataList;
							onGetData(data);
						}
					}), ParseJson);
		}
	}
}
}
