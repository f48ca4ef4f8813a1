/// <summary>
/// Storage provider for the bucket: AWS or Yandex Cloud.
/// </summary>
public enum S3Bucket { AWS, YandexCloud }
