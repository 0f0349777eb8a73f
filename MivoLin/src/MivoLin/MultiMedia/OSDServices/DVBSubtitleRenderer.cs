/*
 * Decodes DVB subtitle PES packets taken from an IDVBSubtitlesData source and paints the result
 * into one ARGB Bitmap. CalcHash is the polling entry: it drains new packets into a queue stamped
 * with arrival time and, once a packet is older than pesDelay milliseconds, passes it to
 * ProcessPES. ProcessPES parses page, region, CLUT, object and display segments into the page and
 * object tables and currentPageCompositionSegment, then calls render or schedules a clear. render
 * fills each region's pixel-code buffer, decodes object run-length data into it through
 * ProcessPixelSubBlock, and maps the codes through the region's CLUT into the bitmap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace MivoLin.MultiMedia.OSDServices
{
    public class DVBSubtitleRenderer
    {
        /// <summary>
        /// Packet source. The constructor enables it for one PID (0 in the two-argument
        /// constructor), and CalcHash pulls packets from it until it returns null.
        /// </summary>
        private IDVBSubtitlesData subtitleData;
        /// <summary>
        /// Target bitmap, created at SCREEN_WIDTH x SCREEN_HEIGHT. A display definition segment
        /// with another size disposes it and creates a new one, so a reference taken earlier from
        /// GetImage or render then points at the disposed instance.
        /// </summary>
        private Bitmap image = null;        
        /// <summary>
        /// Used to wipe the bitmap, and drawn in place of any CLUT entry whose ARGB value is 0.
        /// </summary>
        private Color transparentColor;

        /// <summary>
        /// Value CalcHash returns. It is set to the current tick count as a string whenever a
        /// packet is processed or a scheduled clear runs, and it is null before either has
        /// happened.
        /// </summary>
        private string hash;
        private int nibble_offset = 0;        
        /// <summary>
        /// Page that render draws. Each page composition segment makes its page current. Clear sets
        /// it to null, after which object data segments are ignored and render only wipes the
        /// bitmap.
        /// </summary>
        private PageCompositionSegment currentPageCompositionSegment = null;
        /// <summary>
        /// Pages keyed by page_id. Region composition and CLUT segments are applied only to a page
        /// already stored here, so they are dropped if they arrive before their page's composition
        /// segment.
        /// </summary>
        private Hashtable pageCompositionSegments = new Hashtable();
        /// <summary>
        /// Object pixel data keyed by object_id, shared by all pages. render looks objects up here
        /// by the ids listed in each region. A page composition segment with page_state 2 empties
        /// it.
        /// </summary>
        private Hashtable objects = new Hashtable();
        
        /// <summary>
        /// Pairs a raw PES packet with its local arrival time, taken from DateTime.Now in the
        /// constructor, so CalcHash can hold the packet back for pesDelay milliseconds.
        /// </summary>
        public class TimestampedPES
        {
            public DateTime timestamp;
            public byte[] data;
            public TimestampedPES(byte[] data)
            {
                this.timestamp = DateTime.Now;
                this.data = data;
            }
        }
        
        /// <summary>
        /// Packets awaiting processing, in arrival order. CalcHash only inspects the head, so
        /// packets are processed strictly in the order they arrived.
        /// </summary>
        private Queue<TimestampedPES> pesDelayQueue = new Queue<TimestampedPES>();
        /// <summary>
        /// Wall-clock time of the last render of a page with regions. A scheduled clear is timed
        /// from this point.
        /// </summary>
        private DateTime lastRenderTime = DateTime.Now;
        /// <summary>
        /// When a scheduled clear is due; MinValue means none is pending. ProcessPES sets it on an
        /// empty page, and CalcHash acts on it.
        /// </summary>
        private DateTime clearAtTime = DateTime.MinValue; 
        /// <summary>
        /// PTS-relative time, in milliseconds, of the last render of a page with regions. An empty
        /// page's PTS is compared with it to size the clear delay.
        /// </summary>
        private double lastRenderRelativeTime = 0;
        private int counter = 0;
        /// <summary>
        /// PTS of the first packet that carried one; relative times are measured from it. Zero
        /// doubles as "not yet set", so a first PTS of exactly 0 is replaced by the next nonzero
        /// one.
        /// </summary>
        private ulong firstPTS = 0;

        /// <summary>
        /// Delay in milliseconds between a packet's arrival and its processing. The constructors
        /// overwrite this default with the DVBSubtitleDelay setting.
        /// </summary>
        private int pesDelay = 1200; // msecs
        /// <summary>
        /// Canvas size in pixels. A display definition segment replaces both values with its own
        /// width and height.
        /// </summary>
        private int SCREEN_WIDTH = 720;
        private int SCREEN_HEIGHT = 576;
   
        /// <summary>
        /// Colour table for one clut_id: 256 ARGB values indexed by the pixel code stored in a
        /// region buffer. An entry still at 0 is drawn as transparentColor.
        /// </summary>
        public class CLUT
        {
            public uint[] argb = new uint[256];
            public CLUT()
            {
            }
        }

        /// <summary>
        /// State of one subtitle page. page_regions holds the regions to show, keyed by region_id,
        /// and clutTable holds the page's CLUTs, keyed by clut_id.
        /// </summary>
        public class PageCompositionSegment
        {
            public int page_id;
            public int page_time_out = 0;
            public int page_version_number = -1;
            public int page_state = 0;
            public Hashtable page_regions = new Hashtable();
            public Hashtable clutTable = new Hashtable();
            public PageCompositionSegment()
            {
            }
        }

        /// <summary>
        /// Stored pixel data of one object: the raw run-length bytes of its top and bottom fields,
        /// decoded again by ProcessPixelSubBlock on each render. The version is compared against
        /// each new object segment to decide whether to copy again.
        /// </summary>
        public class SubtitleObject
        {
            public int object_id;
            public int object_version = -1;
            public int object_coding_method;
            public int non_modifying_colour_flag;
            public byte[] top_field;
            public byte[] bottom_field;
            public SubtitleObject()
            {
            }
        }

        /// <summary>
        /// Placement of an object within a region, in region pixels from the region's top-left
        /// corner, as given by a region composition segment.
        /// </summary>
        public class RegionObject
        {
            public int object_id;
            public int object_horizontal_position;
            public int object_vertical_position;
            public int object_type;
            public int object_provider_flag;
            public int foreground_pixel_code;
            public int background_pixel_code;
            public RegionObject()
            {
            }
        }
        /// <summary>
        /// One display region. pixelBuffer holds region_width * region_height pixel codes, one byte
        /// per pixel row by row, whatever region_depth is. region_depth 1, 2 and 3 select which of
        /// the three default codes render fills with when region_fill_flag is set.
        /// </summary>
        public class RegionSegment
        {
            public int region_id;
            public int region_version_number = -1;
            public int region_fill_flag;
            public int region_horizontal_address;
            public int region_vertical_address;
            public int region_width;
            public int region_height;
            public int region_level_of_compatibility;
            public int region_depth;
            public int clut_id;
            public int region_8bit_pixel_code;
            public int region_4bit_pixel_code;
            public int region_2bit_pixel_code;
            public byte[] pixelBuffer;
            public Hashtable objects = new Hashtable();
            public RegionSegment()
            {
            }
        }

        /// <summary>
        /// Builds the renderer for PID 0. int.Parse throws if the DVBSubtitleDelay setting is not
        /// an integer, and that happens before the source is enabled.
        /// </summary>
        public DVBSubtitleRenderer(IDVBSubtitlesData subtitleData, Color transparentColor)
        {
            this.subtitleData = subtitleData;
            // Bitmap(int, int) creates a 32bpp ARGB image, which is the format render assumes when
            // it locks the bits.
            this.image = new Bitmap(SCREEN_WIDTH, SCREEN_HEIGHT);
            // The setting is read once per instance, so changing it later does not affect a
            // renderer that already exists.
            pesDelay = int.Parse(MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Subtitles/DVBSubtitleDelay", "1200"));

            subtitleData.EnableDVBSubtitles(0);
            this.transparentColor = transparentColor;
            Clear();
        }

        /// <summary>
        /// Same as the other constructor, but enables subtitles for the given PID.
        /// </summary>
        public DVBSubtitleRenderer(IDVBSubtitlesData subtitleData, int pid, Color transparentColor)
        {
            this.subtitleData = subtitleData;
            this.image = new Bitmap(SCREEN_WIDTH, SCREEN_HEIGHT);
            pesDelay = int.Parse(MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Subtitles/DVBSubtitleDelay", "1200"));

            subtitleData.EnableDVBSubtitles(pid);
            this.transparentColor = transparentColor;
            Clear();
        }

        /// <summary>
        /// Returns the current bitmap without polling; decoding only advances through CalcHash.
        /// </summary>
        public Image GetImage() { return image; }

        /// <summary>
        /// Wipes the bitmap and forgets the current page. Stored pages, regions, CLUTs and objects
        /// are kept, so the next page composition segment can show them again.
        /// </summary>
        public void Clear()
        {
            
            Graphics gr = Graphics.FromImage(image);
            gr.Clear(this.transparentColor);            
            gr.Dispose();
            currentPageCompositionSegment = null;         
        }

        /// <summary>
        /// Redraws the whole bitmap from the current page. First each region's pixel buffer is
        /// filled and its objects are decoded into it, then each buffer is mapped through its CLUT
        /// onto the screen. Returns the same bitmap instance.
        /// </summary>
        public Image render()
        {
            // Wiping first means that regions no longer listed on the page, or pixels a region no
            // longer covers, do not stay on screen.
            Graphics gr = Graphics.FromImage(image);
            gr.Clear(this.transparentColor);
            gr.Dispose();
            // With no current page only the wipe happens, leaving a fully transparent image.
            if (currentPageCompositionSegment != null)
            {
                MivoLin.Core.Logger.Debug("Render()");
                foreach (RegionSegment reg in currentPageCompositionSegment.page_regions.Values)
                {
                    // With the fill flag set, the whole buffer is reset to the region's default
                    // code for its depth before objects are drawn over it. Without the flag,
                    // pixels from earlier renders stay in the buffer. A depth outside 1 to 3
                    // leaves the buffer as it is.
                    if (reg.region_fill_flag > 0)
                    {
                        byte[] buf = reg.pixelBuffer;
                        if (reg.region_depth == 1)
                        {
                            for (int x = 0; x < buf.Length; x++)
                            {
                                buf[x] = (byte)reg.region_2bit_pixel_code;
                            }
                        }
                        else if (reg.region_depth == 2)
                        {
                            for (int x = 0; x < buf.Length; x++)
                            {
                                buf[x] = (byte)reg.region_4bit_pixel_code;
                            }
                        }
                        else if (reg.region_depth == 3)
                        {
                            for (int x = 0; x < buf.Length; x++)
                            {
                                buf[x] = (byte)reg.region_8bit_pixel_code;
                            }
                        }
                    }
                    // A region may list objects whose data segment has not arrived yet; those are
                    // skipped until it does.
                    foreach (RegionObject regObj in reg.objects.Values)
                    {
                        if (objects.ContainsKey(regObj.object_id))
                        {
                            SubtitleObject subObj = (SubtitleObject)objects[regObj.object_id];
                              nibble_offset = 0;
                              // The top field is decoded from the object's own row and the bottom
                              // field from one row lower, both into the same buffer.
                              ProcessPixelSubBlock(reg, regObj, subObj.top_field, 0, 0, subObj.top_field.Length);
                              nibble_offset = 0;
                              ProcessPixelSubBlock(reg, regObj, subObj.bottom_field, 1, 0, subObj.bottom_field.Length);
                        }
                    }
                }
                

                // Each row of a 32bpp ARGB bitmap is SCREEN_WIDTH * 4 bytes, which the imagePos
                // arithmetic below relies on. SCREEN_WIDTH matches the bitmap because ProcessPES
                // changes the two together.
                BitmapData data = image.LockBits(new Rectangle(0, 0, SCREEN_WIDTH, SCREEN_HEIGHT), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                unsafe
                {
                    try
                    {
                        IntPtr idata = data.Scan0;
                        byte* pdata = (byte*)idata.ToPointer();
                        

                        // Regions are drawn in Hashtable enumeration order, which is unspecified,
                        // so where regions overlap the one enumerated later shows.
                        foreach (RegionSegment reg in currentPageCompositionSegment.page_regions.Values)
                        {
                            // The Hashtable indexer returns null for a missing key, so a region
                            // whose CLUT was never defined throws when its first pixel is looked
                            // up. The catch below logs this, and the remaining regions are not
                            // drawn in this pass.
                            if (!currentPageCompositionSegment.clutTable.ContainsKey(reg.clut_id))
                            {
                                MivoLin.Core.Logger.Error("clut_id is not in table");
                            }

                            CLUT cl = (CLUT)currentPageCompositionSegment.clutTable[reg.clut_id];
                            byte[] regBuf = reg.pixelBuffer;
                            // Regions starting left of, right of or above the screen are skipped
                            // whole. Overflow past the right and bottom edges is clipped below
                            // instead.
                            if (reg.region_horizontal_address < 0 || reg.region_horizontal_address >= SCREEN_WIDTH || reg.region_vertical_address < 0)
                                continue;
                            for (int y = 0; y < reg.region_height; y++)
                            {
                                if (reg.region_vertical_address + y >= SCREEN_HEIGHT)
                                    break;
                                // Worked example: a region at (100, 500) on a 720-wide screen, row
                                // y = 2, starts at byte (100 + 502 * 720) * 4 = 1446160 of the
                                // bitmap, and at y * region_width in its own buffer.
                                int bufPos = y * (reg.region_width);
                                int imagePos = (reg.region_horizontal_address + ((reg.region_vertical_address + y) * SCREEN_WIDTH)) * 4;
                                // Clips the row at the right edge: a 200-pixel region at x = 600
                                // draws only 120 pixels. bufPos is recomputed for the next row, so
                                // the clipped pixels are skipped.
                                int visibleWidth = reg.region_width;
                                if (visibleWidth > SCREEN_WIDTH - reg.region_horizontal_address)
                                    visibleWidth = SCREEN_WIDTH - reg.region_horizontal_address;
                                for (int x = 0; x < visibleWidth; x++)
                                {
                                    // A byte code is always 0 to 255, so it always indexes within
                                    // the 256-entry table.
                                    int pix = regBuf[bufPos++];
                                    uint argb = cl.argb[pix];

                                    // Entries left at 0 in the CLUT, including those with a Y of
                                    // 0, show the transparent colour rather than transparent
                                    // black.
                                    if (argb == 0)
                                    {
                                        argb = (uint)transparentColor.ToArgb();
                                    }
                                    // The value is written low byte first, giving the blue, green,
                                    // red, alpha byte order that 32bpp ARGB uses in memory.
                                    pdata[imagePos++] = (byte)(argb & 0xFF);
                                    pdata[imagePos++] = (byte)((argb & 0xFF00) >> 8);
                                    pdata[imagePos++] = (byte)((argb & 0xFF0000) >> 16);
                                    pdata[imagePos++] = (byte)((argb & 0xFF000000) >> 24);
                                }                                
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        MivoLin.Core.Logger.Error("Unexpected error while bit renderering DVB Subtitle: " + exc.ToString());
                    }

                    image.UnlockBits(data);
                }
            }
            return image;
        }

        /// <summary>
        /// Decodes one field of an object's run-length pixel data into the region's buffer,
        /// starting at the object's position, or one row lower for field 1. Each pass of the outer
        /// loop reads a data type byte and writes pixel codes until an end-of-line condition. The
        /// next pass then starts one region_width past where the previous pass began. The k
        /// argument is returned unchanged.
        /// </summary>
        private int ProcessPixelSubBlock(RegionSegment region, RegionObject regionObject, byte[] buffer, int field, int k, int length)
        {
            byte[] regBuff  =region.pixelBuffer;
            int bufPos = (region.region_width * (regionObject.object_vertical_position)) + regionObject.object_horizontal_position;

            if (field == 1)
            {
                bufPos += region.region_width;
            }
            BitBuffer bits = new BitBuffer(buffer);

            
            // Worked example: a line coded as a 4-bit pixel string followed by the 0xF0
            // end-of-line byte takes two outer passes, one ended by the string's end code and one
            // by 0xF0. bufPos therefore moves down two rows per coded line, which interleaves the
            // two fields.
            while (bits.HasMoreData())
            {
                bool line_end = false;
                nibble_offset = 0;
                int code = bits.GetByte();

                int linePos = bufPos;
                                
                // rowLeft and rowWidth bound writes within the current row; only the 8-bit case
                // uses them.
                int rowLeft = regionObject.object_horizontal_position;
                int rowWidth = region.region_width - regionObject.object_horizontal_position;
                while (bits.HasMoreData() && !line_end)
                {
                    switch (code)
                    {
                        // 2-bit codes: a nonzero pair is one pixel of that colour. 00 1x gives (x
                        // << 2 | next pair) + 3 pixels, 3 to 10, of the colour in the pair after.
                        // 00 01 gives one pixel of colour 0. 00 00 01 gives two pixels of colour
                        // 0. 00 00 10 gives 12 to 27 pixels and 00 00 11 gives 29 to 284 pixels of
                        // the following colour. 00 00 00 ends the string. Example: 00 11 01 10
                        // gives 8 pixels of colour 2.
                        case 0x10: //2-bit/pixel_code_string
                            {
                                int color = 0;
                                int repeat = 0;
                                int numBits = bits.GetTwoBits();
                                if (numBits != 0)
                                {
                                    color = numBits;
                                    repeat = 1;
                                }
                                else
                                {
                                    numBits = bits.GetTwoBits();
                                    if ((numBits & 0x2) != 0)
                                    {
                                        repeat = ((numBits & 0x1) << 2 | bits.GetTwoBits()) + 3;
                                        color = bits.GetTwoBits();
                                    }
                                    else if ((numBits & 0x1) != 0)
                                    {
                                        repeat = 1;
                                    }
                                    else
                                    {
                                        numBits = bits.GetTwoBits();
                                        if (numBits == 0)
                                        {
                                            // After the end code, the reader skips two-bit pairs
                                            // up to the next byte boundary, so the next data type
                                            // byte is read aligned.
                                            while (!bits.IsByteAligned())
                                            {
                                                bits.GetTwoBits();
                                            }
                                            line_end = true;
                                        }
                                        else if (numBits == 1)
                                        {
                                            repeat = 2;
                                        }
                                        else if (numBits == 2)
                                        {
                                            repeat = (bits.GetTwoBits() << 2 | bits.GetTwoBits()) + 12;
                                            color = bits.GetTwoBits();
                                        }
                                        else
                                        {
                                            repeat = (bits.GetTwoBits() << 6 | bits.GetTwoBits() << 4 | bits.GetTwoBits() << 2 | bits.GetTwoBits()) + 29;
                                            color = bits.GetTwoBits();
                                        }
                                    }
                                }
                                // Runs are cut off only at the end of the whole buffer, not at the
                                // row edge; repeats past the buffer end are dropped.
                                for (int i = 0; i < repeat; i++)
                                {
                                    if (bufPos < regBuff.Length)
                                    {
                                        regBuff[bufPos++] = (byte)color;
                                    }
                                }
                            }
                            break;

                        // 4-bit codes: a nonzero nibble is one pixel of that colour. After 0000:
                        // 0nnn with nnn nonzero gives nnn + 2 pixels of colour 0, and 0000 ends
                        // the string. 10nn gives nn + 4 pixels of the next nibble's colour. 1100
                        // and 1101 give one and two pixels of colour 0. 1110 gives the next nibble
                        // plus 9 pixels and 1111 the next byte plus 25 pixels, each followed by a
                        // colour nibble. Example: 0000 1110 0011 0101 gives 12 pixels of colour 5.
                        case 0x11: //4-bit/pixel_code_string
                            {
                                int color = 0;
                                int repeat = 0;
                                int numBits = bits.GetNibble();
                                if (numBits != 0)
                                {
                                    color = numBits;
                                    repeat = 1;
                                }
                                else
                                {
                                    numBits = bits.GetNibble();
                                    if ((numBits & 0x8) == 0)
                                    {
                                        if ((numBits & 0x7) != 0)
                                        {
                                            int incShort = (numBits & 0x7);
                                            repeat = incShort + 2;
                                        }
                                        else
                                        {
                                            // The end code may leave the reader mid-byte, so one
                                            // nibble is skipped to realign.
                                            if (!bits.IsByteAligned())
                                            {
                                                bits.GetNibble();
                                            }
                                            line_end = true;
                                        }
                                    }
                                    else if ((numBits & 0x4) == 0)
                                    {
                                        int incLong = (numBits & 0x3);
                                        repeat = incLong + 4;
                                        numBits = bits.GetNibble();
                                        color = numBits;
                                    }
                                    else if ((numBits & 0x3) == 0)
                                    {
                                        repeat = 1;
                                    }
                                    else if ((numBits & 0x3) == 1)
                                    {
                                        repeat = 2;
                                    }
                                    else if ((numBits & 0x3) == 2)
                                    {
                                        numBits = bits.GetNibble();
                                        int n1 = numBits;
                                        repeat = n1 + 9;
                                        numBits = bits.GetNibble();
                                        color = numBits;
                                    }
                                    else if ((numBits & 0x3) == 3)
                                    {
                                        int n0 = bits.GetNibble();
                                        int n1 = bits.GetNibble();
                                        int incVeryLong = (n0 << 4) | n1;
                                        repeat = incVeryLong + 25;
                                        numBits = bits.GetNibble();
                                        color = numBits;
                                    }                                    
                                }
                                for (int i = 0; i < repeat; i++)
                                {
                                    if (bufPos < regBuff.Length)
                                    {
                                        regBuff[bufPos++] = (byte)color;
                                    }
                                }
                            }
                            break;

                        // 8-bit codes: a nonzero byte is one pixel of that colour. After 0x00, a
                        // byte 0LLLLLLL gives L pixels of colour 0, a second 0x00 ends the string,
                        // and 1LLLLLLL gives L pixels of the colour in the byte that follows.
                        // Example: 00 85 07 gives 5 pixels of colour 7.
                        case 0x12: //8-bit/pixel_code_string
                            {
                                int color = bits.GetByte();
                                if (color == 0)
                                {
                                    color = bits.GetByte();
                                    if ((color & 0x80) == 0)
                                    {
                                        if (color == 0)
                                        {
                                            line_end = true;
                                        }
                                        else
                                        {
                                            int run = color & 0x7f;
                                            for (int i = 0; i < run; i++)
                                            {
                                                // Unlike the 2- and 4-bit cases, writes here stop at
                                                // the right edge of the region row, counted from the
                                                // object's horizontal position.
                                                if (rowLeft++ < rowWidth)
                                                {
                                                    regBuff[bufPos++] = 0;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int run = color & 0x7F;
                                        int pixelCode = bits.GetByte();
                                        for (int i = 0; i < run; i++)
                                        {
                                            if (rowLeft++ < rowWidth)
                                            {
                                                regBuff[bufPos++] = (byte)pixelCode;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    int pixel = color;
                                    if (rowLeft++ < rowWidth)
                                    {
                                        regBuff[bufPos++] = (byte)pixel;
                                    }
                                }
                            }
                            break;

                        // Map tables of 2, 4 or 16 bytes are read and discarded, so pixel codes
                        // reach the buffer unmapped. The byte after the table becomes the data
                        // type for the rest of the line.
                        case 0x20: //2_to_4-bit_map-table
                        case 0x21: //2_to_8-bit_map-table
                        case 0x22: //4_to_8-bit_map-table
                            for (int i = code == 0x20 ? 2 : code == 0x21 ? 4 : 16; i > 0; i--)
                            {
                                bits.GetByte();
                            }
                            code = bits.GetByte();
                            break;

                        // End of object line: stops the inner loop, so the write position moves
                        // down one row.
                        case 0xF0:
                            line_end = true;
                            break;
                    }                   
                    
    
                }
                // The next line starts one region width below where this pass began, whatever the
                // pass wrote. Reaching the end of the buffer stops decoding.
                bufPos = linePos + region.region_width;
                if (bufPos >= regBuff.Length)
                {
                    return k;
                }

            }            
            return k;
        }

        /// <summary>
        /// Parses one PES packet. It checks the stream id, takes the PTS as milliseconds since the
        /// first PTS seen, walks the subtitle segments into the shared tables, and then renders or
        /// schedules a clear. Any exception, such as an index past the packet end, is caught and
        /// logged, and whatever was parsed before it is kept.
        /// </summary>
        private void ProcessPES(byte[] data)
        {
            double relTime = 0;
            try
            {
                // 189 (0xBD) is the private_stream_1 stream id that carries DVB subtitles; other
                // packets are ignored.
                if (data[3] == 189)
                {
                    // The fixed header is 9 bytes, and byte 8 gives the length of the optional
                    // header fields that follow, so the payload starts after both.
                    int PES_header_data_length = data[8];
                    int payload_offset = PES_header_data_length + 9;

                    // The mask keeps bit 7 but not bit 6, so this yields 2 whenever the PTS flag
                    // is set and 0 otherwise.
                    int PTS_DTS_flags = (data[7] & 0xB0) >> 6;

                    if (PTS_DTS_flags == 2)
                    {
                        // Going by the shifts, these five values hold PTS bits 7 to 0, 15 to 8, 23
                        // to 16, 31 to 24, and bit 32, gathered across the marker bits of bytes 9
                        // to 13.
                        ulong pts_32_30 = (ulong)(((data[13] & 0xFE) >> 1) | ((data[12] & 0x01) << 7));
                        ulong pts_29_22 = (ulong)(((data[12] & 0xFE) >> 1) | ((data[11] & 0x02) << 6));
                        ulong pts_21_15 = (ulong)(((data[11] & 0xFC) >> 2) | ((data[10] & 0x03) << 6));
                        ulong pts_14_7 = (ulong)(((data[10] & 0xFC) >> 2) | ((data[9] & 0x06) << 5));
                        ulong pts_6_0 = (ulong)(((data[9] & 0x08) >> 3));

                        // This is the 33bit PTS timestamp, shown in khz, ie, 90,000 = 1sec
                        // and 90 = 1msec
                        ulong pts = (
                            (pts_32_30) |
                            (pts_29_22 << 8) |
                            (pts_21_15 << 16) |
                            (pts_14_7 << 24) |
                            (pts_6_0 << 32)
                            );

                        if (firstPTS == 0)
                            firstPTS = pts;

                        MivoLin.Core.Logger.Debug("PTS: " + ((pts - firstPTS)/90.0));
                        // Worked example: with firstPTS 90000 and pts 270000, relTime is 180000 /
                        // 90 = 2000 ms. Packets without a PTS keep a relTime of 0.
                        relTime = ((pts - firstPTS)/90.0);
                    }

                    // The payload opens with data_identifier 0x20 and a stream id byte. Segments
                    // follow, each starting with sync byte 0x0F, until the data ends or some other
                    // byte is found where a sync byte should be.
                    if (data[payload_offset] == 0x20)
                    {
                        payload_offset++;
                        byte subtitle_stream_id = data[payload_offset++];
                        byte sync_byte = data[payload_offset++];

                        while (sync_byte == 0x0F)
                        {
                            byte segment_type = data[payload_offset++];
                            // The segment header after the sync byte holds the type, a 16-bit
                            // page_id and a 16-bit segment length, both big-endian.
                            // startOfSegmentOffset lets each case bound its loop and lets the walk
                            // skip to the next segment afterwards.
                            int page_id = (data[payload_offset] << 8) | data[payload_offset + 1];
                            payload_offset += 2;
                            int length = (data[payload_offset] << 8) | data[payload_offset + 1];
                            payload_offset += 2;
                            int startOfSegmentOffset = payload_offset;
                            switch (segment_type)
                            {
                                // Page composition: makes the page current, creating it on first
                                // sight, and rebuilds its visible region list.
                                case 0x10:
                                    {
                                        // Make new page_id entry if we haven't rendered it yet
                                        PageCompositionSegment page_composition_segment = null;
                                        if (pageCompositionSegments.ContainsKey(page_id))
                                        {
                                            page_composition_segment = (PageCompositionSegment)pageCompositionSegments[page_id];
                                            currentPageCompositionSegment = page_composition_segment;
                                        }
                                        else
                                        {
                                            page_composition_segment = new PageCompositionSegment();
                                            pageCompositionSegments[page_id] = page_composition_segment;
                                            currentPageCompositionSegment = page_composition_segment;
                                        }

                                        page_composition_segment.page_time_out = data[payload_offset++];
                                        page_composition_segment.page_version_number = (data[payload_offset]) >> 4;
                                        page_composition_segment.page_state = (data[payload_offset] & 0x0C) >> 2;
                                        payload_offset++;
                                        
                                        // page_state 1 and 2 discard the region definitions before
                                        // the list is rebuilt, so every listed region starts as a
                                        // new, empty RegionSegment; state 2 also discards all
                                        // object data. With state 0, listed regions keep their
                                        // size, buffer and objects.
                                        if (page_composition_segment.page_state == 1)
                                            page_composition_segment.page_regions.Clear();

                                        if (page_composition_segment.page_state == 2)
                                        {
                                            page_composition_segment.page_regions.Clear();
                                            objects.Clear();
                                        }
                                        
                                        // Only the regions listed show; a listed one keeps its definition.
                                        Hashtable previous_regions = page_composition_segment.page_regions;
                                        page_composition_segment.page_regions = new Hashtable();
                                        while (payload_offset < startOfSegmentOffset + length)
                                        {
                                            // Each region entry is 6 bytes: the id, a reserved
                                            // byte, then 16-bit horizontal and vertical addresses
                                            // in screen pixels.
                                            int region_id = data[payload_offset++];
                                            payload_offset++; //reserved
                                            RegionSegment reg = null;
                                            if (previous_regions.ContainsKey(region_id))
                                            {
                                                reg = (RegionSegment)previous_regions[region_id];
                                                page_composition_segment.page_regions[region_id] = reg;
                                            }
                                            else
                                            {
                                                reg = new RegionSegment();
                                                reg.region_id = region_id;
                                                page_composition_segment.page_regions[region_id] = reg;
                                            }
                                           
                                            reg.region_horizontal_address = (data[payload_offset] << 8) | data[payload_offset + 1];
                                            payload_offset += 2;

                                            reg.region_vertical_address = (data[payload_offset] << 8) | data[payload_offset + 1];
                                            payload_offset += 2;
                                            
                                        }                                                                                
                                    }                                    
                                    break;

                                // Region composition: updates a region only if its page exists and
                                // the region is in the page's current list; otherwise the segment
                                // is ignored.
                                case 0x11:
                                    {
                                        PageCompositionSegment page_composition_segment = null;
                                        if (pageCompositionSegments.ContainsKey(page_id))
                                        {
                                            page_composition_segment = (PageCompositionSegment)pageCompositionSegments[page_id];
                                        }

                                        if (page_composition_segment != null)
                                        {
                                            int region_id = data[payload_offset++];
                                            RegionSegment reg = null;
                                            if (page_composition_segment.page_regions.ContainsKey(region_id))
                                            {
                                                reg = (RegionSegment)page_composition_segment.page_regions[region_id];
                                            }

                                            if (reg != null)
                                            {                                                
                                                reg.region_version_number = (data[payload_offset] & 0xF0) >> 4;
                                                reg.region_fill_flag = (data[payload_offset] & 0x08) >> 3;
                                                payload_offset++;
                                                
                                                reg.region_width = (data[payload_offset] << 8) | data[payload_offset + 1];
                                                payload_offset += 2;
                                                
                                                reg.region_height = (data[payload_offset] << 8) | data[payload_offset + 1];
                                                payload_offset += 2;                                                

                                                reg.region_level_of_compatibility = (data[payload_offset] & 0xE0) >> 5;
                                                // region_depth keeps the raw 3-bit code, and render
                                                // treats 1, 2 and 3 as 2-, 4- and 8-bit.
                                                reg.region_depth = (data[payload_offset] & 0x1C) >> 2;
                                                payload_offset++;

                                                reg.clut_id = data[payload_offset++];

                                                reg.region_8bit_pixel_code = data[payload_offset++];

                                                reg.region_4bit_pixel_code = (data[payload_offset] & 0xF0) >> 4;
                                                reg.region_2bit_pixel_code = (data[payload_offset] & 0x0C) >> 2;
                                                payload_offset++;

                                                // The buffer is reallocated only when the size
                                                // changes. A new buffer starts as all zeros, while a
                                                // kept one still holds earlier pixels.
                                                if (reg.pixelBuffer == null)
                                                    reg.pixelBuffer = new byte[reg.region_width * reg.region_height];
                                                else if (reg.pixelBuffer.Length != reg.region_width * reg.region_height)
                                                    reg.pixelBuffer = new byte[reg.region_width * reg.region_height];

  
                                                // The object list is rebuilt from this segment
                                                // alone, so the lookup below only finds an id
                                                // repeated within the same segment, and the later
                                                // entry wins.
                                                reg.objects.Clear();
                                                
                                                while (payload_offset < startOfSegmentOffset + length)
                                                {
                                                    int object_id = (data[payload_offset] << 8) | data[payload_offset + 1];
                                                    payload_offset += 2;
                                                    RegionObject region_object = null;
                                                    if (reg.objects.ContainsKey(object_id))
                                                    {
                                                        region_object = (RegionObject)reg.objects[object_id];
                                                    }
                                                    else
                                                    {
                                                        region_object = new RegionObject();
                                                        region_object.object_id = object_id;
                                                        reg.objects[object_id] = region_object;
                                                    }
                                                    
                                                    // Each object entry is 6 bytes: a 16-bit id, then
                                                    // type, provider flag and a 12-bit horizontal
                                                    // position, then a 12-bit vertical position. Types 1
                                                    // and 2 add foreground and background codes, making
                                                    // 8 bytes.
                                                    region_object.object_type = (data[payload_offset] & 0xC0) >> 6;
                                                    region_object.object_provider_flag = (data[payload_offset] & 0x30) >> 4;
                                                    region_object.object_horizontal_position = ((data[payload_offset] & 0x0F) << 8) | data[payload_offset + 1];
                                                    payload_offset += 2;

                                                    region_object.object_vertical_position = ((data[payload_offset] & 0x0F) << 8) | data[payload_offset + 1];
                                                    payload_offset += 2;

                                                    if (region_object.object_type == 0x01 || region_object.object_type == 0x02)
                                                    {
                                                        region_object.foreground_pixel_code = data[payload_offset++];
                                                        region_object.background_pixel_code = data[payload_offset++];                                                        
                                                    }
                                                }                                                                                                                                                                                       
                                            }
                                        }
                                    }
                                    break;

                                // CLUT definition: creates the page's CLUT on first sight and
                                // overwrites only the entries listed, so the others keep their
                                // earlier values.
                                case 0x12:
                                    {
                                        PageCompositionSegment page_composition_segment = null;
                                        if (pageCompositionSegments.ContainsKey(page_id))
                                        {
                                            page_composition_segment = (PageCompositionSegment)pageCompositionSegments[page_id];
                                        }

                                        if (page_composition_segment != null)
                                        {
                                            byte[] full_8_bit_LUT = new byte[1024];                                            

                                            for (int i = 0; i < 256; i++)
                                            {
                                                full_8_bit_LUT[i + 256 + 128] = (byte)i;
                                            }

                                            for (int i = 0; i < 384; i++)
                                            {
                                                full_8_bit_LUT[i] = 0;
                                                full_8_bit_LUT[i + 384 + 256] = 0xFF;
                                            }
                                            
                                            int clut_id = data[payload_offset++];
                                            int version_number = data[payload_offset];
                                            payload_offset++;

                                            if (!page_composition_segment.clutTable.ContainsKey(clut_id))
                                            {
                                                page_composition_segment.clutTable[clut_id] = new CLUT();
                                            }
                                            
                                            CLUT clut = (CLUT)page_composition_segment.clutTable[clut_id];
                                                       
                                            //CLUT_entry
                                            while (payload_offset < startOfSegmentOffset + length)
                                            {
                                                // The entry header is the entry id and a flags byte
                                                // whose bit 0 selects full-range coding. The other
                                                // flag bits are not read, so entries meant for any
                                                // bit depth land at the same index of one 256-entry
                                                // table.
                                                int entry_id = data[payload_offset++];
                                                int full_range_flag = data[payload_offset] & 0x01;
                                                payload_offset++;
                                                if (full_range_flag == 1)
                                                {
                                                    // Full range: Y, Cr, Cb and T are whole bytes, and
                                                    // alpha is 255 - T. RGB comes from the usual
                                                    // YCbCr-to-RGB coefficients. Example: Y 235, Cr 128,
                                                    // Cb 128 and T 0 give R = G = B = 235, so the ARGB
                                                    // value is 0xFFEBEBEB.
                                                    int Y_value = data[payload_offset++];
                                                    int CR_value = data[payload_offset++];
                                                    int CB_value = data[payload_offset++];
                                                    byte T_value = (byte)(255 - data[payload_offset++]);
                                                    byte R_value = (byte)(Y_value + 1.402 * (CR_value - 128));
                                                    byte G_value = (byte)(Y_value - 0.34414 * (CB_value - 128) - 0.71414 * (CR_value - 128));
                                                    byte B_value = (byte)(Y_value + 1.772 * (CB_value - 128));

                                                    clut.argb[entry_id] = (((uint)T_value) << 24) | (((uint)R_value) << 16) | (((uint)G_value) << 8) | ((uint)B_value);
                                                    // A Y of 0 marks the entry transparent: storing 0
                                                    // makes render draw transparentColor there.
                                                    if (Y_value == 0)
                                                    {
                                                        clut.argb[entry_id] = 0; //transparent
                                                    }
                                                }
                                                else
                                                {                                                    
                                                    // Reduced range: two bytes hold a 6-bit Y, 4-bit Cr,
                                                    // 4-bit Cb and 2-bit T, each shifted up to fill a
                                                    // byte. Example: bytes 0xFE 0x20 give Y 252, Cr 128,
                                                    // Cb 128 and T 0, so the ARGB value is 0xFFFCFCFC. T
                                                    // bits 11 give alpha 255 - 192 = 63.
                                                    int Y_value =  data[payload_offset] & 0xFC;
                                                    int CR_value = (((data[payload_offset] & 0x03) << 2) | (((data[payload_offset + 1] & 0xC0)) >> 6)) << 4;
                                                    int CB_value = (data[payload_offset + 1] & 0x3C) << 2;
                                                    byte T_value = (byte)(255 - ((data[payload_offset + 1] & 0x03) << 6));
                                                    payload_offset += 2;
                                                    byte R_value = (byte)(Y_value + 1.402 * (CR_value - 128));
                                                    byte G_value = (byte)(Y_value - 0.34414 * (CB_value - 128) - 0.71414 * (CR_value - 128));
                                                    byte B_value = (byte)(Y_value + 1.772 * (CB_value - 128));

                                                    clut.argb[entry_id] = (((uint)T_value) << 24) | (((uint)R_value) << 16) | (((uint)G_value) << 8) | ((uint)B_value);
                                                    if (Y_value == 0)
                                                    {
                                                        clut.argb[entry_id] = 0; //transparent
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;

                                // Object data: ignored while no page is current; otherwise stored
                                // under its object_id for any page to use.
                                case 0x13:
                                    if (currentPageCompositionSegment != null)
                                    {
                                        int object_id = (data[payload_offset] << 8) | data[payload_offset + 1];
                                        payload_offset += 2;
                                        
                                        SubtitleObject subObj = null;
                                        if (objects.ContainsKey(object_id))
                                        {
                                            subObj = (SubtitleObject)objects[object_id];
                                        }
                                        else
                                        {
                                            subObj = new SubtitleObject();
                                            subObj.object_id = object_id;
                                            objects[object_id] = subObj;
                                        }

                                        
                                        int object_version = (data[payload_offset] & 0xF0) >> 4;
                                        int coding_method = (data[payload_offset] & 0x0C) >> 2;
                                        int non_modifying_colour_flag = (data[payload_offset] & 0x02) >> 1;
                                        payload_offset++;

                                        // Pixel-coded object: the top and bottom field lengths
                                        // follow. Field bytes are copied only when the version
                                        // differs from the stored one, so a resent object with the
                                        // same version keeps its data.
                                        if (coding_method == 0)
                                        {
                                            int top_field_len = (data[payload_offset] << 8) | data[payload_offset + 1];
                                            payload_offset += 2;
                                            int bottom_field_len = (data[payload_offset] << 8) | data[payload_offset + 1];
                                            payload_offset += 2;
                                            int start_of_top = payload_offset;
                                            if (subObj.object_version != object_version)
                                            {
                                                subObj.object_version = object_version;
                                                subObj.non_modifying_colour_flag = non_modifying_colour_flag;
                                                subObj.object_coding_method = coding_method;


                                                if (subObj.top_field == null || top_field_len != subObj.top_field.Length)
                                                {
                                                    subObj.top_field = new byte[top_field_len];
                                                }

                                                // A bottom length of 0 means the bottom field
                                                // repeats the top. The top bytes are copied into
                                                // both fields, and render draws them again one row
                                                // lower.
                                                int bflen = bottom_field_len;
                                                if (bflen == 0)
                                                    bflen = top_field_len;

                                                if (subObj.bottom_field == null || bflen != subObj.bottom_field.Length)
                                                {
                                                    subObj.bottom_field = new byte[bflen];
                                                }
                                                Array.Copy(data, payload_offset, subObj.top_field, 0, top_field_len);
                                                if (bottom_field_len == 0)
                                                {
                                                    Array.Copy(data, payload_offset, subObj.bottom_field, 0, top_field_len);
                                                }
                                                else
                                                {
                                                    payload_offset += top_field_len;
                                                    Array.Copy(data, payload_offset, subObj.bottom_field, 0, bottom_field_len);
                                                    payload_offset += bottom_field_len;
                                                }
                                            }

                                            // When nothing advanced the offset, because the
                                            // version was the same or the bottom length was 0, it
                                            // is moved past both fields here.
                                            if (payload_offset == start_of_top)
                                            {
                                                payload_offset = start_of_top + bottom_field_len + top_field_len;
                                            }

                                            if (data.Length > payload_offset)
                                            {
                                                byte time = data[payload_offset++];
                                            }
                                        }
                                        else if (coding_method == 1)
                                        {
                                            int numChars = data[payload_offset++];
                                            for (int j = 0; j < numChars; j++)
                                            {
                                                int character_code = (data[payload_offset] << 8) | data[payload_offset + 1];
                                                payload_offset += 2;

                                            }
                                        }
                                    }
                                    break;

                                // Display definition: width and height are sent minus one, so 719
                                // and 575 give 720 x 576. A new size replaces the bitmap; stored
                                // regions and their positions are kept.
                                case 0x14:
                                    int type_336_288 = data[payload_offset++];
                                    int width = ((data[payload_offset] << 8) | data[payload_offset + 1]) + 1;
                                    payload_offset += 2;
                                    int height = ((data[payload_offset] << 8) | data[payload_offset + 1]) + 1;
                                    payload_offset += 2;
                                    
                                    if (width != SCREEN_WIDTH || height != SCREEN_HEIGHT)
                                    {
                                        SCREEN_WIDTH = width;
                                        SCREEN_HEIGHT = height;
                                        if (image != null)
                                            image.Dispose();
                                        image = new Bitmap(SCREEN_WIDTH, SCREEN_HEIGHT);
                                    }
                                    break;

                                // End of display set needs no action; rendering follows after the
                                // segment loop.
                                case 0x80:
                                    break;
                            }

                            // Realigns to the end of the segment by its length, whatever the case
                            // read. Unknown segment types are skipped this way, and a case that
                            // read too little or too much does not shift the next header.
                            payload_offset = startOfSegmentOffset + length;
                            // When the packet ends here, the 0 ends the loop.
                            sync_byte = 0;
                            if (data.Length > payload_offset)
                                sync_byte = data[payload_offset++];
                        }
                        // Each parsed packet cancels any pending clear; it may be scheduled again
                        // just below.
                        clearAtTime = DateTime.MinValue;
                        // A page with regions is drawn at once. A page with none is cleared at
                        // once when its PTS is within 200 ms of the last drawn page; otherwise the
                        // clear is scheduled. With lastRenderRelativeTime 5000 and relTime 8000,
                        // the clear is due 3000 ms after lastRenderTime. A packet without a PTS
                        // gives a relTime of 0, a negative delta and an immediate clear.
                        if (currentPageCompositionSegment != null) {
                            if (currentPageCompositionSegment.page_regions.Count > 0)
                            {
                                lastRenderRelativeTime = relTime;
                                lastRenderTime = DateTime.Now;
                                render();
                            }
                            else if (currentPageCompositionSegment.page_regions.Count == 0) {
                                double delta = (relTime - lastRenderRelativeTime); // all msecs                  
                                
                                if (delta > 200)
                                { // schedule clear asynchronously                            
                                    MivoLin.Core.Logger.Debug("Scheduling subtitle clearing in " + delta + " milliseconds");
                                    clearAtTime = lastRenderTime.AddMilliseconds(delta);
                                }
                                else
                                {
                                    // With no regions on the page, render only wipes the bitmap.
                                    render();
                                }
                            }
                        }
                    }
                }         
            }
            catch (Exception exc)
            {
                MivoLin.Core.Logger.Error("Unexpected error processing DVB Subtitle stream: " + exc.ToString());
            }
        }

        /// <summary>
        /// Polling entry. It performs a due clear; otherwise it pulls new packets and processes
        /// those that have waited pesDelay. It returns hash, which gets a new value whenever a
        /// packet is processed or a clear runs.
        /// </summary>
        public string CalcHash()
        {                        
            // A due clear is handled first and returns at once; packets waiting at the source stay
            // there until the next call.
            if (clearAtTime != DateTime.MinValue && clearAtTime < DateTime.Now)
            {
                Clear();
                clearAtTime = DateTime.MinValue;
                hash = DateTime.Now.Ticks.ToString();
                return hash;                
            }

            //Try and fetch any waiting PES packets.
            byte[] newPESdata = subtitleData.GetDVBSubtitlePES();
            while (newPESdata != null)
            {
                //better enqueue them
                pesDelayQueue.Enqueue(new TimestampedPES(newPESdata));
                newPESdata = subtitleData.GetDVBSubtitlePES();
            }
           
            if (pesDelayQueue.Count > 0)
            {
                int x = 0;
                DateTime now = DateTime.Now;
                // Example: with pesDelay 1200, a packet queued at time T is processed on the first
                // call after T + 1.2 s. Processing stops after a packet that schedules a clear,
                // because the next processed packet would reset clearAtTime. Later packets wait
                // for another call, and if they are processed before the clear is due they still
                // cancel it.
                while (pesDelayQueue.Count > 0 && pesDelayQueue.Peek().timestamp.AddMilliseconds(pesDelay) < now)
                {
                    newPESdata = pesDelayQueue.Dequeue().data;                                        
                    ProcessPES(newPESdata);                                                                       
                    x++;                    
                    hash = DateTime.Now.Ticks.ToString();
                    if (clearAtTime != DateTime.MinValue)
                        break;
                }
            }                               
            // Unchanged when nothing was processed, and null if nothing has ever been processed or
            // cleared.
            return hash;
        }

    }



}
