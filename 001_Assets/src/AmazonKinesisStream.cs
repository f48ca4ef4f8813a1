/*
 * Sends byte arrays to the Kinesis stream "records_stream_1" and reads that stream back into a
 * shared queue. Both directions go through one lazily built client, which itself builds Cognito
 * credentials on first use from the pool id and region fields. PutRecord writes one record
 * synchronously with a new partition key each time. GetRecord lists the stream's shards, then
 * reads each shard from its oldest record onward, adding every record's bytes to streamRecords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.CognitoIdentity;
using Amazon.Kinesis;
using Amazon.Kinesis.Model;
using UnityEngine;

/// <summary>
/// Нужен для работы с информацией из <see cref="Amazon.Kinesis"/>.
/// </summary>
//Навык 3 уровня
public class AmazonKinesisStream : MonoBehaviour
{
    private string IdentityPoolId = "YOUR_COGNITO_IDENTITY_POOL_ID";
    /// <summary>
    /// Regions are kept as system-name strings and turned into RegionEndpoint objects by the
    /// properties below on each read; both start as EU Central 1.
    /// </summary>
    private string CognitoIdentityRegion = Amazon.RegionEndpoint.EUCentral1.SystemName;
    private string KinesisRegion = Amazon.RegionEndpoint.EUCentral1.SystemName;
    /// <summary>
    /// Filled by GetRecord in the order records come back, shard by shard; nothing in this class
    /// removes items.
    /// </summary>
    public Queue<byte[]> streamRecords = new Queue<byte[]>();

    IAmazonKinesis _kinesisClient;
    Amazon.Runtime.AWSCredentials _credentials;

    private Amazon.RegionEndpoint _CognitoIdentityRegion
    {
        get { return Amazon.RegionEndpoint.GetBySystemName(CognitoIdentityRegion); }
    }
    private Amazon.RegionEndpoint _KinesisRegion
    {
        get { return Amazon.RegionEndpoint.GetBySystemName(KinesisRegion); }
    }
    private Amazon.Runtime.AWSCredentials Credentials
    {
        get
        {
            // The credentials are built once and then reused, so changes to IdentityPoolId or
            // CognitoIdentityRegion after the first use have no effect.
            if (_credentials == null)
                _credentials = new CognitoAWSCredentials(IdentityPoolId, _CognitoIdentityRegion);
            return _credentials;
        }
    }
    private IAmazonKinesis Client
    {
        get
        {
            // The first access creates the client, which also forces Credentials to be built;
            // every later call in this class shares that one client.
            if (_kinesisClient == null)
                _kinesisClient = new AmazonKinesisClient(Credentials, _KinesisRegion);

            return _kinesisClient;
        }
    }

    public void PutRecord(byte[] putData)
    {
        // The stream wraps putData and is disposed once the synchronous PutRecord call returns.
        using (MemoryStream memoryStream = new MemoryStream(putData))
        {
            // The counter is pre-incremented from -1, so the keys run "partitionKey0",
            // "partitionKey1", and so on, one new key per record.
            Client.PutRecord(new PutRecordRequest
            {
                Data = memoryStream,
                PartitionKey = "partitionKey" + ++partitionKeyConter,
                StreamName = "records_stream_1"
            });
        }
    }
    long partitionKeyConter = -1;

    /// <summary>
    /// Being async void, this returns to the caller at its first await, and the caller gets no task
    /// to wait on.
    /// </summary>
    public async void GetRecord()
    {
        DescribeStreamRequest describeRequest = new DescribeStreamRequest
        {
            StreamName = "records_stream_1"
        };

        List<Shard> shards = (await Client
            .DescribeStreamAsync(describeRequest)).StreamDescription.Shards;

        // One iterator request is made per shard; TRIM_HORIZON starts reading at the oldest record
        // still kept in that shard. The shards are read one after another, and the next shard
        // starts only when the loop for the current one ends.
        foreach (GetShardIteratorRequest requestIterator in from shard in shards
                                                            select new GetShardIteratorRequest
                                                            {
                                                                StreamName = "records_stream_1",
                                                                ShardId = shard.ShardId,
                                                                ShardIteratorType = ShardIteratorType.TRIM_HORIZON
                                                            })
        {

            string nextIterator =
                (await Client.GetShardIteratorAsync(requestIterator)).ShardIterator;

            // The loop ends only when the service returns no next iterator, so an open shard keeps
            // being polled, with a pause while it has no new records.
            while (!string.IsNullOrEmpty(nextIterator))
            {
                var recordRequest = new GetRecordsRequest
                {
                    Limit = 1000,
                    ShardIterator = nextIterator
                };

                // Each call returns up to 1000 records plus the iterator for the following call.
                var response = await Client.GetRecordsAsync(recordRequest);
                nextIterator = response.NextShardIterator;
                List<Record> records = response.Records;

                if (records.Count > 0)
                {
                    Debug.Log("Received records. " + records.Count);
                    foreach (Record record in records)
                    {
                        // ToArray copies the record's data stream into a new byte array for the
                        // queue.
                        streamRecords.Enqueue(record.Data.ToArray());
                    }
                }

                // The one-second pause happens only after an empty batch; after a non-empty batch
                // the next request is sent at once.
                if (records.Count == 0)
                    await System.Threading.Tasks.Task.Delay(1000);
            }
        }
    }
}
