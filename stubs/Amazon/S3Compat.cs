/*
 * Stands in for the AWS SDK for .NET 2.x members the game calls that AWSSDK.S3 3.7 no longer has
 * on .NET: Amazon.AWSClientFactory.CreateAmazonS3Client, the synchronous IAmazonS3 calls and
 * GetObjectResponse.WriteResponseStreamToFile. Each hands on to the package's async method and
 * waits for it, so S3 errors still come out as AmazonS3Exception. The client talks to the S3
 * service at GAME_S3_URL (default http://127.0.0.1:8643, the game server stand-in), path style,
 * with no retries (a failed call fails at once), no checksum trailers and no chunked bodies.
 */
using System;
using System.Threading;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace Amazon
{
	public static class AWSClientFactory
	{
		public static IAmazonS3 CreateAmazonS3Client(AWSCredentials credentials, RegionEndpoint region)
		{
			AmazonS3Config config = new AmazonS3Config
			{
				ServiceURL = Environment.GetEnvironmentVariable("GAME_S3_URL") ?? "http://127.0.0.1:8643",
				ForcePathStyle = true,
				AuthenticationRegion = region.SystemName,
				RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
				ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED,
				MaxErrorRetry = 0
			};
			return new AmazonS3Client(credentials, config);
		}
	}
}

namespace Amazon.S3
{
	public static class AmazonS3SyncExtensions
	{
		public static PutObjectResponse PutObject(this IAmazonS3 client, PutObjectRequest request)
		{
			request.UseChunkEncoding = false;
			return client.PutObjectAsync(request).GetAwaiter().GetResult();
		}

		public static GetObjectResponse GetObject(this IAmazonS3 client, GetObjectRequest request)
		{
			return client.GetObjectAsync(request).GetAwaiter().GetResult();
		}

		public static CopyObjectResponse CopyObject(this IAmazonS3 client, CopyObjectRequest request)
		{
			return client.CopyObjectAsync(request).GetAwaiter().GetResult();
		}

		public static ListBucketsResponse ListBuckets(this IAmazonS3 client)
		{
			return client.ListBucketsAsync().GetAwaiter().GetResult();
		}

		public static ListObjectsResponse ListObjects(this IAmazonS3 client, ListObjectsRequest request)
		{
			return client.ListObjectsAsync(request).GetAwaiter().GetResult();
		}

		public static void WriteResponseStreamToFile(this GetObjectResponse response, string filePath)
		{
			response.WriteResponseStreamToFileAsync(filePath, false, CancellationToken.None).GetAwaiter().GetResult();
		}
	}
}
