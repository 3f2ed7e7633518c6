/*
 * Holds the metadata, optional received bytes and HALCON image of one incoming image. Dispose
 * releases the native image and drops the byte buffer, and ReadHImage marks the item as read.
 */
using HalconDotNet;
using System;
using Sense.Algorithm.Comm;

namespace Sense.Algorithm.SolidWelding
{
    public class NewImgItem : IDisposable
    {
        public string first_in_time;
        public string title;
        public int index;
        public int light_type;
        public string csv_path;
        public string shm_name;
        public uint shm_length;

        public string is_rotate;
        public int width;
        public int height;
        public bool read_done;

        public int port;

        public HImage img { get; set; }  //原始图像

        public byte[] receive_data;
        public int receive_length;
        public int rec_index;
        public NewImgItem()
        {
            first_in_time = "";
            title = "";
            index = 0;
            light_type = 0;
            csv_path = "";
            shm_name = "";
            shm_length = 0;
            width = 0;
            height = 0;
            is_rotate = "";
            read_done = false;
            port = 0;
            img = null;
            receive_data = null;
            receive_length = 0;
            rec_index = 0;
        }

        /// <summary>
        /// Setting img to null makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (img != null)
            {
                img.Dispose();
                img = null;
            }
            receive_data = null;

        }

        public HImage ReadHImage()
        {
            HImage hImage = null;
            try
            {
            }
            catch (Exception ex)
            {
                AppLog.Error("Read ShareMemory Error,shm_name:" + shm_name + "," + ex.ToString());
            }
            finally
            {
                // In the finally block, read_done becomes true whether the read returns normally
                // or throws.
                read_done = true;
            }
            return hImage;
        }
    }

}
