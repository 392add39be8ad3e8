/*
 * Scans every manifest resource of the executing assembly once, in the static constructor, and
 * builds a table of the named entries packed inside each resource stream, with the byte offset and
 * length of each entry's payload. read_spec_info does the parsing: it loads a whole stream, walks
 * its headers, type list, padding, position tables and name section, and returns the entry names
 * with their offsets and lengths, or three empty arrays when any check fails. Resources that yield
 * no entries are dropped, so the parallel static arrays stay aligned by index. ContainsResource
 * and ExtractResource then search this table by entry name, and ExtractResource reopens the
 * resource to copy one payload out to a new file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Reflection;
using System.Resources;

/// <summary>
/// All state is static; the type initializer fills the tables before the first call to either
/// method, and no shown code writes them afterwards.
/// </summary>
internal sealed class ResourceExtractor
{
    /*
         ______________________________________________________

                 MEMBERS
         ______________________________________________________
    */
    
    private static Assembly current_assembly;
    /// <summary>
    /// Names of the manifest resources kept after parsing; index i here matches index i in the
    /// three arrays below. It is left as an empty array when nothing is kept, so the methods can
    /// test Length without a null check.
    /// </summary>
    private static string[] serializabled_res_names;
    /// <summary>
    /// Per kept resource, the entry names decoded from its name section as two-byte UTF-16 units.
    /// </summary>
    private static string[][] serializabled_res_info_file_name;
    /// <summary>
    /// Per kept resource, the byte count of each entry's payload, in the same order as the names
    /// above.
    /// </summary>
    private static uint[][] serializabled_res_info_file_length;
    /// <summary>
    /// Per kept resource, the absolute position in the resource stream of each entry's first
    /// payload byte, which lies past one skipped byte and the four-byte length field.
    /// </summary>
    private static uint[][] serializabled_res_info_file_offset;
    /// <summary>
    /// Bytes that read_spec_info expects in the gap up to the next 8-byte boundary after the type
    /// list; a gap of v bytes must match the first v of these seven.
    /// </summary>
    private static byte[] null_padding;
    
    
    
    /*
         ______________________________________________________

                 STATIC CONSTRUCTORS
         ______________________________________________________
    */


    static ResourceExtractor()
    {
        // Runs once before first use. The names are fetched first, then each resource is parsed on
        // its own, and a resource whose stream is missing or fails to parse gets empty entries
        // instead of stopping the scan.
        Stream r_s = null;
        uint z;
        string[] s_rn_s;
        string[][] s_rni_s;
        uint[][] s_rnil_s;  
        uint[][] s_rnio_s;  
        
        s_rn_s = null;
        s_rni_s = null;
        s_rnil_s = null;
        s_rnio_s = null;
        
        z = 0;
        
        null_padding = new byte[] { (byte) 'P', (byte) 'A', (byte) 'D', 
                                    (byte) 'P', (byte) 'A', (byte) 'D', 
                                    (byte) 'P' };

        try
        {
            // A failure here is swallowed and leaves the names null, so the check below treats it
            // like an assembly with no resources.
            current_assembly = System.Reflection.Assembly.GetExecutingAssembly();
            serializabled_res_names = current_assembly.GetManifestResourceNames();
        }
        catch(Exception)
        {
        }

        if(serializabled_res_names == null || serializabled_res_names.Length == 0)
        {
            // The info arrays stay null on this path; ContainsResource returns before touching
            // them because Length is zero.
            serializabled_res_names = new string[0];

            return;
        }

        // Allocated at full size first; resources that end up with no entries are compacted out
        // after the loop.
        serializabled_res_info_file_name = new string[serializabled_res_names.Length][];
        serializabled_res_info_file_length = new uint[serializabled_res_names.Length][];
        serializabled_res_info_file_offset = new uint[serializabled_res_names.Length][];
        
        for(int i = 0; i < serializabled_res_names.Length; i++)
        {
            try
            {
                r_s = current_assembly.GetManifestResourceStream(serializabled_res_names[i]);

                if(r_s == null)
                {
                    // A null stream gets empty entries, which marks the resource for removal
                    // below.
                    serializabled_res_info_file_name[i] = new string[0];
                    serializabled_res_info_file_length[i] = new uint[0];
                    serializabled_res_info_file_offset[i] = new uint[0];

                    continue;
                }
                
                // read_spec_info throws for an unreadable or unseekable stream or a failed read;
                // the catch below turns that into empty entries as well.
                serializabled_res_info_file_name[i] = ResourceExtractor.read_spec_info(r_s, out serializabled_res_info_file_offset[i], 
                                                                                    out serializabled_res_info_file_length[i]);
                
                // The stream is closed right after parsing because only positions are kept;
                // ExtractResource reopens it when it needs the bytes.
                if(r_s != null)
                {
                    try
                    {
                        r_s.Close();
                        r_s.Dispose();
                        r_s = null;
                    }
                    catch(Exception)
                    {
                        r_s = null;
                    }
                }
            }
            catch(Exception)
            {
                serializabled_res_info_file_name[i] = new string[0];
                serializabled_res_info_file_length[i] = new uint[0];
                serializabled_res_info_file_offset[i] = new uint[0];
                
                if(r_s != null)
                {
                    try
                    {
                        r_s.Close();
                        r_s.Dispose();
                        r_s = null;
                    }
                    catch(Exception)
                    {
                        r_s = null;
                    }
                }
            }
        }

        // Counts the resources that yielded at least one entry. Example: with three resources
        // where only the second parsed to nothing, z ends as 2.
        z = 0;
        for(int i = 0; i < serializabled_res_names.Length; i++)
            if(serializabled_res_info_file_name[i].Length > 0)
                z++;

        // Every resource is usable, so the arrays already have the right shape.
        if(z == serializabled_res_names.Length)
            return;
        
        if(z == 0)
        {
            // None usable: the result matches having no resources at all.
            serializabled_res_names = new string[0];
            
            serializabled_res_info_file_name = null;
            serializabled_res_info_file_length = null;
            serializabled_res_info_file_offset = null;

            return;
        }
        
        
        // The full arrays are set aside and smaller ones rebuilt holding only usable resources, in
        // their original order; in the example above, old indexes 0 and 2 become 0 and 1.
        s_rn_s = serializabled_res_names;
        s_rni_s = serializabled_res_info_file_name;
        s_rnil_s = serializabled_res_info_file_length;
        s_rnio_s = serializabled_res_info_file_offset;
        
        serializabled_res_names = new string[z];
        serializabled_res_info_file_name = new string[z][];
        serializabled_res_info_file_length = new uint[z][];
        serializabled_res_info_file_offset = new uint[z][];
        
        z = 0;
        for(int i = 0; i < s_rn_s.Length; i++)
        {
            if(s_rni_s[i].Length > 0)
            {
                serializabled_res_names[z] = s_rn_s[i];
                serializabled_res_info_file_name[z] = s_rni_s[i];
                serializabled_res_info_file_length[z] = s_rnil_s[i];
                serializabled_res_info_file_offset[z] = s_rnio_s[i];

                z++;
            }
        }
        
        s_rn_s = null;
        s_rni_s = null;
        s_rnil_s = null;
        s_rnio_s = null;

    }

    /// <summary>
    /// Parses a whole resource stream and returns its entry names, filling offset and length in the
    /// same order. Argument and read problems throw, while every format mismatch returns three
    /// empty arrays that the caller treats as no entries. Every four-byte value is assembled
    /// little-endian as an unsigned 32-bit integer, one byte at a time.
    /// </summary>
    private static string[] read_spec_info(Stream s, out uint[] offset, 
                                                out uint[] length)
    {
        byte[] ba = null;
        long l = 0;
     
        uint i_t, i_sf, i_l, i_pl, t_sf, t_ho, t_so;
        
        int n;

        Exception e_c;
        
        int v;
        uint n_l;
        
        uint[] u_sk;
        uint[] u_s;

        uint u_e;
        uint u_t;
        
        string[] s_l = null;
        char[] c_l = null;
        int j_l;

        if(s == null)
            throw new InvalidArgumentException();

        if(s.CanRead == false || s.CanSeek == false)
            throw new InvalidArgumentException();


        // The whole stream is loaded into one array, so its length must fit an int; the
        // InvalidStateException for a larger stream is wrapped like any other read failure.
        try
        {
            s.Seek(0, System.IO.SeekOrigin.Begin);

            l = s.Length;
            if(l > (long) ((long) System.Int32.MaxValue))
                throw new InvalidStateException();

            ba = new byte[l];
            
            s.Read(ba, 0, ba.Length);
        }
        catch(Exception e)
        {
            e_c = new LookupMissException(e);
            
            if(ba != null)
            {
                ba = null;
            }
             
            throw e_c;
        }


        // The fixed header needs 12 bytes: the magic word, a version word and the length of the
        // block that follows.
        if(12 > ba.Length)
        {
            ba = null;

            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }

        i_t = (uint) ba[3];
        i_t = (i_t << 8) | ba[2];
        i_t = (i_t << 8) | ba[1];
        i_t = (i_t << 8) | ba[0];
        
        // The first word must be the magic value 0xBEEFCACE.
        if(i_t != 0xBEEFCACE)
        {
            ba = null;

            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }
        
        i_sf = (uint) ba[7];
        i_sf = (i_sf << 8) | ba[6];
        i_sf = (i_sf << 8) | ba[5];
        i_sf = (i_sf << 8) | ba[4];            

        // Only version 1 is accepted in this header.
        if(i_sf != 1)
        {
            ba = null;
            
            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }
        
        i_pl = (uint) ba[11];
        i_pl = (i_pl << 8) | ba[10];
        i_pl = (i_pl << 8) | ba[9];
        i_pl = (i_pl << 8) | ba[8];
        
        // i_pl, the byte length of the block after the fixed header, must lie inside the buffer.
        if((long) ((long) i_pl) >= ba.Length || 12 + (long) ((long) i_pl) > ba.Length)
        {
            ba = null;
            
            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }
        
        // Walks the block as strings, each a one-byte length followed by that many bytes, until
        // their total equals i_pl exactly. Example: i_pl = 10 accepts strings of 4 and 4 bytes (5
        // + 5) but rejects 4 and 5 (5 + 6 > 10). With i_pl = 0 the first string already
        // overshoots, so the stream is rejected.
        i_l = 0;
        n = 12;
        
        do
        {
            i_sf = ba[n];
            
            if(i_l + (i_sf + 1) > i_pl)
            {
                ba = null;

                length = new uint[0];
                offset = new uint[0];
                return new string[0];
            }
            
            i_l += i_sf + 1;
            n += (int) i_sf + 1;
                    
        } while(i_l != i_pl);
        
        
        // A second 12-byte header follows: a version that must be 1 or 2, the entry count t_sf,
        // and a type-name count t_so that may not exceed t_sf.
        if(n + 12 > ba.Length)
        {
            ba = null;
            
            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }

        t_ho = (uint) ba[n + 3];
        t_ho = (t_ho << 8) | ba[n + 2];
        t_ho = (t_ho << 8) | ba[n + 1];
        t_ho = (t_ho << 8) | ba[n + 0];
    
        if(t_ho < 1 || t_ho > 2)
        {
            ba = null;
            
            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }

        t_sf = (uint) ba[n + 7];
        t_sf = (t_sf << 8) | ba[n + 6];
        t_sf = (t_sf << 8) | ba[n + 5];
        t_sf = (t_sf << 8) | ba[n + 4];
        
        t_so = (uint) ba[n + 11];
        t_so = (t_so << 8) | ba[n + 10];
        t_so = (t_so << 8) | ba[n + 9];
        t_so = (t_so << 8) | ba[n + 8];
        
        if(t_so > t_sf)
        {
            ba = null;
            
            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }

        n += 12;
        
        
        // Skips the t_so type names, each a nonzero one-byte length and that many bytes, checking
        // each against the buffer end.
        for(int i = 0; i < (long) ((long) t_so); i++)
        {
            if(n + 1 > ba.Length)
            {
                ba = null;
                
                length = new uint[0];
                offset = new uint[0];
                return new string[0];
            }
            
            n_l = ba[n];
            
            if(n_l == 0)
            {
                ba = null;
                
                length = new uint[0];
                offset = new uint[0];
                return new string[0];
            }
            
            if(n + (long) ((long) (1 + n_l)) > ba.Length)
            {
                ba = null;
                
                length = new uint[0];
                offset = new uint[0];
                return new string[0];
            }
                
            n += 1 + (int) ((int) n_l);            
        }
        
       
        // Aligns n up to a multiple of 8. Example: n = 29 gives v = 3, so bytes 29..31 must read
        // 'P','A','D' and n becomes 32; when n is already aligned, v is 8 and nothing is checked.
        v = 8 - (n & 7);
        
        if(v != 8)
        {
            if(n + v > ba.Length)
            {
                ba = null;
                
                length = new uint[0];
                offset = new uint[0];
                return new string[0];
            }
 
            for(int i = 0; i < v; i++)
            {
                if(ba[n + i] != null_padding[i])
                {
                    ba = null;

                    length = new uint[0];
                    offset = new uint[0];
                    return new string[0];
                }
            }
            
            n += v;
        }

        // With entries present, the rest is t_sf four-byte values that are read but not used
        // afterwards, t_sf name positions, one data-section offset, and then the name section
        // itself.
        if(t_sf > 0)
        {
            // Checks that both tables and the data-section offset fit: 4·t_sf + 4·t_sf + 4 bytes
            // from n.
            if(n + (uint) ((long) (t_sf << 2)) + (uint) ((long) ((uint) ((long) (t_sf << 2)))) + (uint) 4 > ba.Length)
            {
                ba = null;
                
                length = new uint[0];
                offset = new uint[0];
                return new string[0];
            }
            
            u_sk = new uint[t_sf];

            for(int i = 0; i < (long) ((long) t_sf); i++)
            {
                u_sk[i] = (uint) ba[n + 3];
                u_sk[i] = (u_sk[i] << 8) | ba[n + 2];
                u_sk[i] = (u_sk[i] << 8) | ba[n + 1];
                u_sk[i] = (u_sk[i] << 8) | ba[n];

                n += 4;
            }

            u_s = new uint[t_sf];
            
            for(int i = 0; i < (long) ((long) t_sf); i++)
            {
                u_s[i] = (uint) ba[n + 3];
                u_s[i] = (u_s[i] << 8) | ba[n + 2];
                u_s[i] = (u_s[i] << 8) | ba[n + 1];
                u_s[i] = (u_s[i] << 8) | ba[n];

                n += 4;
            }

            u_e = (uint) ba[n + 3];
            u_e = (u_e << 8) | ba[n + 2];
            u_e = (u_e << 8) | ba[n + 1];
            u_e = (u_e << 8) | ba[n];
            
            n += 4;
            
            // u_t marks the start of the name section; each u_s[i] is relative to it and must stay
            // inside the buffer.
            u_t = (uint) n;
            
            for(int i = 0; i < (long) ((long) t_sf); i++)
            {
                if(u_t + (uint) ((long) u_s[i]) > ba.Length)
                {
                    ba = null;
                    
                    length = new uint[0];
                    offset = new uint[0];
                    return new string[0];
                }
            }

            if(u_e > (uint) ((long) ba.Length))
            {
                ba = null;
                
                length = new uint[0];
                offset = new uint[0];
                return new string[0];
            }

            s_l = new string[t_sf];
            
            offset = new uint[t_sf];
            length = new uint[t_sf];

            // For each entry, its name is decoded and its payload located; one bad entry rejects
            // the whole resource.
            for(int i = 0; i < (long) ((long) t_sf); i++)
            {
                j_l = ba[u_t + (long) ((uint) ((long) u_s[i]))];
                
                // The name's byte count must be nonzero and even because it is decoded as two-byte
                // units; the check after it also covers the four-byte data offset that follows the
                // name.
                if(j_l == 0 || (j_l & 1) == 1)
                {
                    ba = null;
                    
                    length = new uint[0];
                    offset = new uint[0];
                    return new string[0];
                }
                
                if(u_t + (long) ((long) u_s[i]) + (uint) 1 + (uint) 4 + j_l > ba.Length)
                {
                    ba = null;
                    
                    length = new uint[0];
                    offset = new uint[0];
                    return new string[0];
                }

                c_l = new char[(int) (j_l >> 1)];

                n = (int) (u_t + (long) ((long) u_s[i]) + (uint) 1);

                for(int j = 0; j < c_l.Length; j++)
                {
                    c_l[j] = (char) (ba[n + 1] << 8 | ba[n]);
                    n += 2;
                }
                
                s_l[i] = new string(c_l);
                c_l = null;
                
                // This offset is relative to u_e and becomes absolute only after both range checks
                // below.
                offset[i] = (uint) ba[n + 3];
                offset[i] = (offset[i] << 8) | ba[n + 2];
                offset[i] = (offset[i] << 8) | ba[n + 1];
                offset[i] = (offset[i] << 8) | ba[n];

                n += 4;
                
                if(offset[i] > (uint) ((long) ba.Length))
                {
                    ba = null;
                    
                    length = new uint[0];
                    offset = new uint[0];
                    return new string[0];
                }

                if(offset[i] + (uint) ((long) u_e) > (uint) ((long) ba.Length))
                {
                    ba = null;
                    
                    length = new uint[0];
                    offset = new uint[0];
                    return new string[0];
                }

                // At the absolute offset one byte is skipped and the next four give the payload
                // length, then offset advances by 5 to the first payload byte. Example: u_e = 400
                // and a relative offset of 16 give 416, the length is read from bytes 417..420 and
                // the payload starts at 421.
                offset[i] += u_e;
              
                if(offset[i] + (uint) 1 + (uint) 4 > ba.Length)
                {
                    ba = null;
                    
                    length = new uint[0];
                    offset = new uint[0];
                    return new string[0];
                }
                
                n = (int) (offset[i] + (uint) 1);
                
                length[i] = (uint) ba[n + 3];
                length[i] = (length[i] << 8) | ba[n + 2];
                length[i] = (length[i] << 8) | ba[n + 1];
                length[i] = (length[i] << 8) | ba[n];

                offset[i] += (uint) 5;

                // The payload must end inside the buffer, which lets ExtractResource read just
                // offset + length bytes from the start.
                if((uint) ((long) length[i]) > (uint) ((long) ba.Length) || 
                   offset[i] + (uint) ((long) length[i]) > (uint) ((long) ba.Length))
                {
                    ba = null;
                    
                    length = new uint[0];
                    offset = new uint[0];
                    return new string[0];
                }
            }
            
            ba = null;
            
            return s_l;
        }
        
        
        // With no entries, the remaining four bytes must equal the stream length and end the
        // stream exactly, yet this path returns empty arrays whether or not those checks pass, so
        // such a resource is always dropped.
        if(n + 4 > ba.Length)
        {
            ba = null;
            
            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }

        u_e = (uint) ba[n + 3];
        u_e = (u_e << 8) | ba[n + 2];
        u_e = (u_e << 8) | ba[n + 1];
        u_e = (u_e << 8) | ba[n + 0];
        
        n += 4;
        
        if((uint) ((long) u_e) != (uint) ((long) ba.Length))
        {
            ba = null;
            
            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }
        
        if(n != ba.Length)
        {
            ba = null;
            
            length = new uint[0];
            offset = new uint[0];
            return new string[0];
        }
        
        length = new uint[0];
        offset = new uint[0];
        return new string[0];
    }
    
    /*
         ______________________________________________________

                 MEMBER METHODS
         ______________________________________________________
    */
    

    internal static bool ContainsResource(string name)
    {
        // Null or empty names throw. Otherwise every entry of every kept resource is scanned with
        // String.CompareTo, a culture-sensitive comparison, and the first match returns true.
        if(name == null || name == System.String.Empty)
            throw new InvalidArgumentException();
            
        // Guards the case where the constructor left the info arrays null.
        if(serializabled_res_names.Length == 0)
            return false;
    
        for(int i = 0; i < serializabled_res_names.Length; i++)
        {
            for(int j = 0; j < serializabled_res_info_file_name[i].Length; j++)
            {
                if(serializabled_res_info_file_name[i][j].CompareTo(name)
                                                                == 0)
                {
                    return true;
                }
            }
        }
        
        return false;
    
    }


    /// <summary>
    /// Copies the payload of the first entry named n into a new file derived from dst_file and
    /// returns true once it is written and closed. A name not in the table, null or empty included,
    /// throws InvalidArgumentException; a missing resource stream or a failed file creation returns
    /// false.
    /// </summary>
    internal static bool ExtractResource(string n, string dst_file)
    {
        FileStream fs = null;
        Stream s = null;
        string tmp_s = System.String.Empty;
        byte[] src_buf = null;
        Exception e_c = null;
        
        if(ResourceExtractor.ContainsResource(n) == false)
            throw new InvalidArgumentException();
            
        for(int i = 0; i < serializabled_res_names.Length; i++)
        {
            for(int j = 0; j < serializabled_res_info_file_name[i].Length; j++)
            {
                if(serializabled_res_info_file_name[i][j].CompareTo(n) == 0)
                {
                    // tmp_s goes by ref into CreateUniqueFileStream, so after that call it holds
                    // the path actually created, and every cleanup below deletes that path.
                    tmp_s = dst_file;
                
                    try
                    {
                        try
                        {
                            // The resource is opened again because the constructor kept only
                            // positions, not bytes.
                            s = current_assembly.GetManifestResourceStream(serializabled_res_names[i]);

                            if(s == null)
                            {
                                return false;
                            }
                            
                            s.Seek(0, System.IO.SeekOrigin.Begin);

                            // Reads from the start of the stream up to the payload's end. Example:
                            // offset 421 and length 1000 read 1421 bytes, of which bytes 421..1420
                            // are written out.
                            src_buf = new byte[(uint) ((long) serializabled_res_info_file_length[i][j]
                                                    + (uint) ((long) serializabled_res_info_file_offset[i][j]))];

                            s.Read(src_buf, 0, src_buf.Length);
                            
                            if(s != null)
                            {
                                try
                                {
                                    s.Close();
                                    s.Dispose();
                                    s = null;
                                }
                                catch(Exception)
                                {
                                    s = null;
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            e_c = new LookupMissException(e);
                            
                            if(s != null)
                            {
                                try
                                {
                                    s.Close();
                                    s.Dispose();
                                    s = null;
                                }
                                catch(Exception ee)
                                {
                                    // If closing also fails, both exceptions are passed on
                                    // together.
                                    e_c = new LookupMissException(ee, e);
                                    s = null;
                                }
                            }
                            
                            if(src_buf != null)
                            {
                                src_buf = null;
                            }
                            
                            // This throw is caught by the outer catch below; fs is still null
                            // there, so nothing is returned and the search goes on to later
                            // entries, ending in InvalidStateException if no other entry of the
                            // same name succeeds.
                            throw e_c;
                        }
                        
                        fs = AppEnvironment.CreateUniqueFileStream(ref tmp_s, false, true, false);
                         
                        if(fs == null)
                        {
                            src_buf = null;
                            
                            return false;
                        }

                        fs.Seek(0, System.IO.SeekOrigin.Begin);
                        // Only the payload slice is written, at the beginning of the new file.
                        fs.Write(src_buf, (int) serializabled_res_info_file_offset[i][j],
                                        (int) serializabled_res_info_file_length[i][j]);
                        
                        fs.Flush();

                        try
                        {
                            fs.Close();
                            fs.Dispose();
                            fs = null;
                            
                            return true;
                        }
                        catch(Exception)
                        {
                            // A failed close leaves the file's content uncertain, so the file is
                            // removed and false returned.
                            fs = null;

                            AppEnvironment.TryDeleteFile(tmp_s);
                            
                            return false;
                        }
                    }
                    catch(Exception)
                    {
                        // Reached for write or flush failures, where fs is set, and for the
                        // rethrown read failure, where fs is null and the loop continues.
                        src_buf = null;

                        if(fs != null)
                        {
                            try
                            {
                                fs.Close();
                                fs.Dispose();
                                fs = null;

                                AppEnvironment.TryDeleteFile(tmp_s);

                                return false;
                            }
                            catch(Exception)
                            {
                                fs = null;

                                AppEnvironment.TryDeleteFile(tmp_s);

                                return false;
                            }
                        }
                    }
                }
            }
        }

        // Reached only when ContainsResource found the name but every matching attempt fell
        // through the outer catch.
        throw new InvalidStateException();
    }    
}
