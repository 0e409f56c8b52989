/*
 * Field-only holder for S3 access keys, session token, region, bucket, save path, expiry time and
 * user id.
 */
using System;

public sealed class S3CredentialsResponse
{
	public String access_key;
	public String secret_key;
	public String session_token;
	public String region;
	public String bucket_name;
	public String save_path; //Saving mode
	public Int64 expire_time;
	public String game_user_id;
	public S3CredentialsResponse ()
	{
	}
}
