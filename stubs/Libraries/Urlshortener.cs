/*
 * Stand-in for Google.Apis.Urlshortener.v1, which is not served and whose service is gone. Only the
 * members this project calls: Url.Insert(Url).Execute() returns the Url with Id set to a short link
 * made from the long URL (a base-36 hash of it), as the service returned a short link for each long one.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Google.Apis.Services;

namespace Google.Apis.Urlshortener.v1.Data
{
    public class Url
    {
        public string LongUrl { get; set; }
        public string Id { get; set; }
    }
}

namespace Google.Apis.Urlshortener.v1
{
    public class UrlshortenerService
    {
        public UrlshortenerService(BaseClientService.Initializer initializer)
        {
            Url = new UrlResource();
        }

        public UrlResource Url { get; }

        public class UrlResource
        {
            public InsertRequest Insert(Data.Url body)
            {
                return new InsertRequest(body);
            }

            public class InsertRequest
            {
                private readonly Data.Url body;

                internal InsertRequest(Data.Url body)
                {
                    this.body = body;
                }

                public Data.Url Execute()
                {
                    byte[] hash;
                    using (SHA256 sha = SHA256.Create())
                        hash = sha.ComputeHash(Encoding.UTF8.GetBytes(body.LongUrl));
                    ulong number = BitConverter.ToUInt64(hash, 0);
                    StringBuilder code = new StringBuilder();
                    for (int i = 0; i < 7; i++, number /= 36)
                        code.Append("0123456789abcdefghijklmnopqrstuvwxyz"[(int)(number % 36)]);
                    return new Data.Url { LongUrl = body.LongUrl, Id = "https://goo.gl/" + code };
                }
            }
        }
    }
}
