// Stand-in for the AWS SDK for .NET parts the code calls (Kinesis client and models, Cognito credentials, RegionEndpoint,
// S3 Tag): nothing goes to AWS; the client keeps each stream in this process (one shard), so records put are the records read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon
{
    public sealed class RegionEndpoint
    {
        private static readonly Dictionary<string, RegionEndpoint> regions = new Dictionary<string, RegionEndpoint>(StringComparer.OrdinalIgnoreCase);

        public static readonly RegionEndpoint EUCentral1 = Region("eu-central-1");

        public string SystemName { get; }

        private RegionEndpoint(string systemName) => SystemName = systemName;

        private static RegionEndpoint Region(string name)
        {
            lock (regions)
            {
                if (!regions.TryGetValue(name, out var r)) regions[name] = r = new RegionEndpoint(name);
                return r;
            }
        }

        public static RegionEndpoint GetBySystemName(string systemName) => Region(systemName);

        public override string ToString() => SystemName;
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials
    {
    }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : Amazon.Runtime.AWSCredentials
    {
        public string IdentityPoolId { get; }
        public RegionEndpoint Region { get; }

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            IdentityPoolId = identityPoolId;
            Region = region;
        }
    }
}

namespace Amazon.S3.Model
{
    public class Tag
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

namespace Amazon.Kinesis.Model
{
    public class ShardIteratorType
    {
        public static readonly ShardIteratorType TRIM_HORIZON = new ShardIteratorType("TRIM_HORIZON");
        public static readonly ShardIteratorType LATEST = new ShardIteratorType("LATEST");
        public string Value { get; }
        private ShardIteratorType(string value) => Value = value;
        public override string ToString() => Value;
    }

    public class Record
    {
        public MemoryStream Data { get; set; }
        public string PartitionKey { get; set; }
        public string SequenceNumber { get; set; }
    }

    public class Shard
    {
        public string ShardId { get; set; }
    }

    public class StreamDescription
    {
        public string StreamName { get; set; }
        public List<Shard> Shards { get; set; } = new List<Shard>();
    }

    public class PutRecordRequest
    {
        public MemoryStream Data { get; set; }
        public string PartitionKey { get; set; }
        public string StreamName { get; set; }
    }

    public class PutRecordResponse
    {
        public string ShardId { get; set; }
        public string SequenceNumber { get; set; }
    }

    public class DescribeStreamRequest
    {
        public string StreamName { get; set; }
    }

    public class DescribeStreamResponse
    {
        public StreamDescription StreamDescription { get; set; }
    }

    public class GetShardIteratorRequest
    {
        public string StreamName { get; set; }
        public string ShardId { get; set; }
        public ShardIteratorType ShardIteratorType { get; set; }
    }

    public class GetShardIteratorResponse
    {
        public string ShardIterator { get; set; }
    }

    public class GetRecordsRequest
    {
        public int Limit { get; set; }
        public string ShardIterator { get; set; }
    }

    public class GetRecordsResponse
    {
        public string NextShardIterator { get; set; }
        public List<Record> Records { get; set; } = new List<Record>();
    }
}

namespace Amazon.Kinesis
{
    using Amazon.Kinesis.Model;
    using Amazon.Runtime;

    public interface IAmazonKinesis : IDisposable
    {
        PutRecordResponse PutRecord(PutRecordRequest request);
        Task<DescribeStreamResponse> DescribeStreamAsync(DescribeStreamRequest request, CancellationToken cancellationToken = default);
        Task<GetShardIteratorResponse> GetShardIteratorAsync(GetShardIteratorRequest request, CancellationToken cancellationToken = default);
        Task<GetRecordsResponse> GetRecordsAsync(GetRecordsRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonKinesisClient : IAmazonKinesis
    {
        private const string ShardId = "shardId-000000000000";
        // A shard allows five reads a second; an open shard is read again after that pause.
        private const int ReadPauseMs = 200;
        private static readonly Dictionary<string, List<Record>> streams = new Dictionary<string, List<Record>>();

        /// <summary>
        /// Credentials and region are ignored here; the real client signs each call with them and
        /// sends it to that region.
        /// </summary>
        public AmazonKinesisClient(AWSCredentials credentials, RegionEndpoint region) { }

        /// <summary>
        /// An unknown stream name is created on first use, where the service throws
        /// ResourceNotFoundException.
        /// </summary>
        private static List<Record> Stream(string name)
        {
            if (!streams.TryGetValue(name, out var records)) streams[name] = records = new List<Record>();
            return records;
        }

        public PutRecordResponse PutRecord(PutRecordRequest request)
        {
            lock (streams)
            {
                var records = Stream(request.StreamName);
                // Sequence numbers are the record's index padded to 20 digits, not values the
                // service would assign.
                var sequence = records.Count.ToString("D20");
                records.Add(new Record { Data = new MemoryStream(request.Data.ToArray()), PartitionKey = request.PartitionKey, SequenceNumber = sequence });
                return new PutRecordResponse { ShardId = ShardId, SequenceNumber = sequence };
            }
        }

        public Task<DescribeStreamResponse> DescribeStreamAsync(DescribeStreamRequest request, CancellationToken cancellationToken = default)
        {
            lock (streams) Stream(request.StreamName);
            return Task.FromResult(new DescribeStreamResponse
            {
                StreamDescription = new StreamDescription { StreamName = request.StreamName, Shards = { new Shard { ShardId = ShardId } } }
            });
        }

        // An iterator is "<stream>|<position>".
        public Task<GetShardIteratorResponse> GetShardIteratorAsync(GetShardIteratorRequest request, CancellationToken cancellationToken = default)
        {
            int position;
            lock (streams) position = request.ShardIteratorType == ShardIteratorType.LATEST ? Stream(request.StreamName).Count : 0;
            // These iterators never expire, unlike the service's, which lapse after five minutes.
            return Task.FromResult(new GetShardIteratorResponse { ShardIterator = request.StreamName + "|" + position });
        }

        public async Task<GetRecordsResponse> GetRecordsAsync(GetRecordsRequest request, CancellationToken cancellationToken = default)
        {
            int split = request.ShardIterator.LastIndexOf('|');
            string stream = request.ShardIterator.Substring(0, split);
            int position = int.Parse(request.ShardIterator.Substring(split + 1));
            List<Record> records;
            lock (streams) records = Stream(stream).Skip(position).Take(request.Limit > 0 ? request.Limit : 10000).ToList();
            if (records.Count == 0) await Task.Delay(ReadPauseMs, cancellationToken);
            return new GetRecordsResponse
            {
                Records = records.Select(r => new Record { Data = new MemoryStream(r.Data.ToArray()), PartitionKey = r.PartitionKey, SequenceNumber = r.SequenceNumber }).ToList(),
                NextShardIterator = stream + "|" + (position + records.Count),
            };
        }

        public void Dispose() { }
    }
}
