/*
 * Uploads a named log file to an S3 bucket and records the outcome in App.logUploadStatus as a
 * status name. UploadLogFile checks internet access first, then whether the AWS site answers, and
 * only then reads AWSResponse.xml from the user roaming folder. The access key, secret key and
 * bucket name it holds are decrypted before the client and request are built. Any exception is
 * logged and reported as false.
 */
using System;
using System.IO;
using Amazon.S3.Model;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.ViewModel;
using Amazon.S3;

namespace USBRecoveryCreator.Utilities
{
    class AmazonS3Bucket
    {
        /// <summary>
        /// Set inside each upload's using block, so it is disposed once that block ends.
        /// </summary>
        private AmazonS3Client s3Client;

        public AmazonS3Bucket()
        { }
        public bool UploadLogFile(String fileName)
        {

            bool logUploaded = false;
            try
            {

                // Returns before the site check or the config file is touched.
                if (!MainViewModel.IsInternetAvailable())
                {
                    App.logUploadStatus = LogFileUploadStatus.InternetNotAvailable.ToString();
                    return false;
                }


                DDM configSettings = new DDM();
                AWSResponse awsResponse = new AWSResponse();
                bool isSiteAlive = WebServices.GetAWSResponseInfo();

                PutObjectRequest request;
                S3Response response;

                if (isSiteAlive)
                {
                    configSettings =
                        Serializer.Deserialize<DDM>(
                            MainViewModel.LoadXMLtoString(Path.Combine(Constants.userRomingFolderRootPath,
                                "AWSResponse.xml")));
                    // A nonzero code skips the upload, leaves the status unchanged and ends with
                    // false.
                    if (configSettings.AWSUrlResponse.Code == 0)
                    {
                        using (this.s3Client = new AmazonS3Client(
                            AESCryptography.DecryptText(configSettings.AWSUrlResponse.credentials.AccessKey),
                            AESCryptography.DecryptText(configSettings.AWSUrlResponse.credentials.SecretKey)))
                        {
                            // The object key is the bare file name, and the local path joins that
                            // same name to the log directory.
                            request = new PutObjectRequest
                            {
                                BucketName =
                                    AESCryptography.DecryptText(configSettings.AWSUrlResponse.credentials.
                                        BucketName),
                                Key = fileName,
                                FilePath = Constants.logDirectory + @"\" + fileName,
                                ContentType = "text/plain"
                            };


                            response = s3Client.PutObject(request);
                            // Only a non-null response counts as uploaded.
                            if (response != null)
                            {
                                App.logUploadStatus = LogFileUploadStatus.Uploaded.ToString();
                                logUploaded = true;
                            }
                        }
                    }
                }
                else
                {
                    App.logUploadStatus = LogFileUploadStatus.SiteDown.ToString();
                }

            }
            catch (Exception excep)
            {
                Logger.Log("Unable to upload log file to AWS");
                // The full exception is logged only in extensive mode, and the status field keeps
                // its earlier value.
                if (Constants.IsExtensiveLog)
                {
                    Logger.LogException("Unable to upload log file to AWS", excep);
                }
                return false;
            }

            return logUploaded;
        }
    }
}
