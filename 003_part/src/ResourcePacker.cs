/*
 * Packs several files into one C# source fragment that embeds their bytes. All sources are first
 * concatenated into a temporary file, each starting on a 16-byte boundary, while their lengths and
 * offsets are recorded; the temporary file is then re-read in 64 KiB chunks and written out as
 * text declaring serializabled_info_lengths, serializabled_info_offsets and one byte-array literal
 * per chunk in real_data_arrays. Text is built in a FolderPathHolder, drained after each section
 * and written one byte per character through a single reused buffer. On failure the temporary and
 * output files are removed and false is returned.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Resources;

internal sealed class ResourcePacker
{
    /*
         ______________________________________________________

                 MEMBER METHODS
         ______________________________________________________
    */


     internal static bool BuildResourceBundle(string[] src_files, 
                                        ref string dst_file)
     {
         // files_data[0][i] holds the byte length of source i, and files_data[1][i] its offset in
         // the concatenated data.
         long[][] files_data;
         byte[] buffer = null;
         char[] c_l = null;
         int read_length = 0;
         FileStream src_fs = null;
         FileStream dst_fs = null;
         string tmp_s = System.String.Empty;
         int buffer_length = 0;
         FolderPathHolder wq = null;
         
         if(src_files == null || src_files.Length == 0)
            throw new InvalidArgumentException();
     
         if(dst_file == null || dst_file == System.String.Empty)
            throw new InvalidArgumentException();
         
         // Any missing source returns false before any file is created.
         for(int i = 0; i < src_files.Length; i++)
         {
            if(File.Exists(src_files[i]) == false)
                return false;
         }
            
         // 2 MiB buffer shared by the copy loop, the padding writes and the text-to-byte
         // conversion.
         buffer = new byte[2097152];
         files_data = new long[2][];
         files_data[0] = new long[src_files.Length];
         files_data[1] = new long[src_files.Length];

         try
         {
             // tmp_s receives the path of the temporary concatenation file, which every exit below
             // deletes.
             dst_fs = AppEnvironment.CreateUniqueTempFile(ref tmp_s, ".data", true);
         
             if(dst_fs == null)
                return false;
             
             for(int i = 0; i < src_files.Length; i++)
             {
                try
                {
                    src_fs = AppEnvironment.OpenFileForRead(src_files[i]);
                
                    // The length is taken by seeking to the end, then the stream is rewound for
                    // copying.
                    src_fs.Seek(0, System.IO.SeekOrigin.End);
                    files_data[0][i] = src_fs.Position;
                    src_fs.Seek(0, System.IO.SeekOrigin.Begin);

                    // Each offset is the previous offset plus the previous length rounded up to a
                    // multiple of 16. Example: lengths 10, 32 and 5 give offsets 0, 16 and 48.
                    if(i > 0)
                        files_data[1][i] = files_data[1][i - 1] + 
                           ((files_data[0][i - 1] > ((files_data[0][i - 1] >> 4) << 4)) ? 
                            (((files_data[0][i - 1] >> 4) + 1) << 4) : (files_data[0][i - 1]));
                    else
                        files_data[1][i] = 0;
                     
                    while((buffer_length = src_fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        dst_fs.Write(buffer, 0, buffer_length);
                    }
                    
                    // Pads the copy up to the 16-byte boundary the offsets assume; the filler
                    // comes from the start of buffer, so it repeats bytes already read instead of
                    // zeros. An empty file gets no padding.
                    if(files_data[0][i] > ((files_data[0][i] >> 4) << 4))
                        dst_fs.Write(buffer, 0, (int) ((((files_data[0][i] >> 4) + 1) << 4) - files_data[0][i]));
                        
                    src_fs.Close();
                    src_fs.Dispose();
                    src_fs = null;
                }
                catch(Exception)
                {
                    // A failure on any source discards the partial temporary file and fails the
                    // whole bundle.
                    if(src_fs != null)
                    {
                        try
                        {
                            src_fs.Close();
                            src_fs.Dispose();
                            src_fs = null;
                        }
                        catch(Exception)
                        {
                        }
                    }
                    
                    try
                    {
                        dst_fs.SetLength(0);
                        dst_fs.Flush();
                        dst_fs.Close();
                        dst_fs.Dispose();
                        dst_fs = null;
                        AppEnvironment.TryDeleteFile(tmp_s);
                    }
                    catch(Exception)
                    {
                        dst_fs = null;
                        AppEnvironment.TryDeleteFile(tmp_s);
                    }

                    return false;
                }
             }
         }
         catch(Exception)
         {
             return false;
         }
         
         try
         {        
             // The temporary stream becomes the read side of the second pass.
             src_fs = dst_fs;
             dst_fs = null;
             
             src_fs.Seek(0, System.IO.SeekOrigin.Begin);
             
             // dst_file is passed by ref, so the caller gets back whatever path the unique-file
             // call settles on, and that path is what cleanup deletes.
             dst_fs = AppEnvironment.CreateUniqueFileStream(ref dst_file, false, true, false);
         
             if(dst_fs == null)
             {
                try
                {
                    src_fs.SetLength(0);
                    src_fs.Flush();
                    src_fs.Close();
                    src_fs.Dispose();
                    src_fs = null;
                    AppEnvironment.TryDeleteFile(tmp_s);
                }
                catch(Exception)
                {
                    src_fs = null;
                    AppEnvironment.TryDeleteFile(tmp_s);
                }

                return false;
             }
             
             // Number of 64 KiB chunks: the total padded size shifted right by 16, plus one when a
             // remainder is left. Example: a total of 150000 bytes gives 2, and since 131072 <
             // 150000 the count becomes 3.
             buffer_length = (int) ((files_data[1][src_files.Length - 1] + 
                                   ((files_data[0][src_files.Length - 1] > ((files_data[0][src_files.Length - 1] >> 4) << 4)) ? 
                                       (((files_data[0][src_files.Length - 1] >> 4) + 1) << 4) : (files_data[0][src_files.Length - 1]))) >> 16);

             buffer_length = (int) ((long) ((long) ((long) (buffer_length << 16))) < (long) (files_data[1][src_files.Length - 1] + ((files_data[0][src_files.Length - 1] > ((files_data[0][src_files.Length - 1] >> 4) << 4)) ? 
                                       (((files_data[0][src_files.Length - 1] >> 4) + 1) << 4) : (files_data[0][src_files.Length - 1]))) ? 
                                        (buffer_length + 1) : (buffer_length));

             wq = new FolderPathHolder(1048576,  1);

             wq.add_output("serializabled_info_lengths = new int[] { ");
             for(int i = 0; i < files_data[0].Length; i++)
             {
                wq.add_output((files_data[0][i]).ToString());
                if(i + 1 != files_data[0].Length)
                    wq.add_output(",");
               
               // When the text size lands in the last five positions of a 1024-character block,
               // five spaces and a newline are added, breaking the long literal into lines.
               // Example: size 2045 gives 2045 & 1023 = 1021, so a break follows.
               if((wq.get_current_output_size() & 1023) >= 1019)
               {
                   wq.add_output("     ");
                   wq.add_output_newline();
               }
             }
             wq.add_output(" };");
             wq.add_output_newline();
             
             
             wq.add_output("serializabled_info_offsets = new int[] { ");
             for(int i = 0; i < files_data[1].Length; i++)
             {
                wq.add_output((files_data[1][i]).ToString());
                if(i + 1 != files_data[1].Length)
                    wq.add_output(",");

               if((wq.get_current_output_size() & 1023) >= 1019)
               {
                   wq.add_output("     ");
                   wq.add_output_newline();
               }
             }
             wq.add_output(" };");
             wq.add_output_newline();

             wq.add_output("byte[][] real_data_arrays = new byte[");
             wq.add_output(buffer_length.ToString());
             wq.add_output("][];");
             wq.add_output_newline();

             // Each char is cast to a byte, keeping only its low eight bits; the text emitted here
             // is ASCII digits, punctuation and identifiers.
             c_l = wq.get_real_contents();
             wq.clear_real_contents();
             
             for(int i = 0; i < c_l.Length; i++)
                 buffer[i] = (byte) c_l[i];
             
             dst_fs.Write(buffer, 0, c_l.Length);
             c_l = null;


             // Chunk i holds the concatenated data from byte i·65536 onward, and the last chunk
             // may be shorter.
             for(int i = 0; i < buffer_length; i++)
             {
                wq.add_output("real_data_arrays[");
                wq.add_output(i.ToString());
                wq.add_output("] = new byte[] { ");

                read_length = src_fs.Read(buffer, 0, 1 << 16);
                 
                for(int j = 0; j < read_length; j++)
                {
                    wq.add_output(buffer[j].ToString()); 
                    if(j + 1 != read_length)
                        wq.add_output(",");

                   if((wq.get_current_output_size() & 1023) >= 1019)
                   {
                       wq.add_output("     ");
                       wq.add_output_newline();
                   }
                 }
                 wq.add_output(" };");
                 wq.add_output_newline();
                 
                 c_l = wq.get_real_contents();
                 wq.clear_real_contents();
                 
                 for(int j = 0; j < c_l.Length; j++)
                     buffer[j] = (byte) c_l[j];
                 
                 dst_fs.Write(buffer, 0, c_l.Length);
                 c_l = null;
             }
             
             // The temporary file is emptied and deleted before the output is closed; a failure
             // here still lets the bundle succeed.
             try
             {
                 src_fs.SetLength(0);
                 src_fs.Flush();
                 src_fs.Close();
                 src_fs.Dispose();
                 src_fs = null;
                 AppEnvironment.TryDeleteFile(tmp_s);
             }
             catch(Exception)
             {
                src_fs = null;
                AppEnvironment.TryDeleteFile(tmp_s);
             }

             dst_fs.Flush();
             dst_fs.Close();
             dst_fs.Dispose();
             dst_fs = null;
             
             return true;
         }
         catch(Exception)
         {
                // Cleanup after any failure in the second pass removes both the temporary file and
                // the partial output.
                if(src_fs != null)
                {
                    try
                    {
                        src_fs.SetLength(0);
                        src_fs.Flush();
                        src_fs.Close();
                        src_fs.Dispose();
                        src_fs = null;
                        AppEnvironment.TryDeleteFile(tmp_s);
                    }
                    catch(Exception)
                    {
                      src_fs = null;
                      AppEnvironment.TryDeleteFile(tmp_s);
                    }
                }                 
                   
                if(dst_fs != null)
                {
                    try
                    {
                        dst_fs.SetLength(0);
                        dst_fs.Flush();
                        dst_fs.Close();
                        dst_fs.Dispose();
                        dst_fs = null;
                        AppEnvironment.TryDeleteFile(dst_file);
                    }
                    catch(Exception)
                    {
                      dst_fs = null;
                      AppEnvironment.TryDeleteFile(dst_file);
                    }
                }                 
                   
                
             return false;
         }
    }

}
