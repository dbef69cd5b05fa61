/*
 * The chip programmers: a station's upload method runs the programmer's stand-in with the firmware
 * of the board designator from FormStart.FW, and reads the tool's answer by its convention.
 */

public class ProgrammersTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "ProgrammersTests_" + Guid.NewGuid().ToString("N"));
    readonly string[] copies = { "fw_0102.hex", "main_p1.hex" };

    public ProgrammersTests()
    {
        // settings.txt and procesortype.txt as the program loads them; the tools' settings name the
        // stand-ins in Programmers/ of the working folder, which is the output folder here too.
        new FormStart().Dispose();
        foreach (string f in new[] { "ID_1/fw_0101.hex", "ID_1/fw_0102.hex", "ID_1/project.rpj", "ID_1/RT_BOOTLDR/boot.bin", "ID_1/RT_BOOTLDR/boot.jflash",
            "ID_2/main_p1.hex", "ID_2/main_p1.rpj", "ID_3/nec_p1.hex" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, f)));
            File.WriteAllText(Path.Combine(folder, f), "PORT=COM3\r\n");
        }
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
        foreach (string f in copies)
        {
            File.Delete(@"C:\Pracovni\AT\Tempfiles\" + f);
        }
    }

    void Rows(params string[] rows)
    {
        FormStart.FW = new string[rows.Length, 4];
        for (int i = 0; i < rows.Length; i++)
        {
            string[] cells = rows[i].Split(';');
            for (int k = 0; k < 4; k++) FormStart.FW[i, k] = k == 2 ? Path.Combine(folder, cells[k]) : cells[k];
        }
    }

    [Fact]
    public void FoundFW_takes_the_designators_row_and_its_newest_firmware()
    {
        Rows("U1a;STM32F030C8;ID_2;5", "U1;RL78 R5F104LE;ID_1\\;7");
        RenesasE1 e1 = new RenesasE1();
        e1.FoundFW("U1");
        Assert.Equal(Path.Combine(folder, "ID_1", "fw_0102.hex"), e1.lastfirmware);
        Assert.Equal(Path.Combine(folder, "ID_1"), Path.GetDirectoryName(e1.lastfirmware));
        Assert.Equal("7", e1.fwid);
        Assert.Equal("RL78 R5F104LE", e1.procesortype);
        foreach (string subfolder in new[] { "\\RT_BOOTLDR\\", "/RT_BOOTLDR/" })
        {
            JLINK jlink = new JLINK();
            jlink.FoundFW("U1", subfolder);
            Assert.Equal(Path.Combine(folder, "ID_1", "RT_BOOTLDR", "boot.bin"), jlink.lastfirmware);
        }
    }

    [Fact]
    public void STM32_row_of_the_processor_table_programs_through_STLINK()
    {
        Rows("U3;STM32F030C8;ID_1;59");
        string method = Enumerable.Range(0, FormStart.PROCESORTYPE.GetLength(0))
            .Where(j => FormStart.FW[0, 1].Contains(FormStart.PROCESORTYPE[j, 0])).Select(j => FormStart.PROCESORTYPE[j, 1]).Single();
        using (FormR5_UT090 station = new FormR5_UT090())
        {
            Assert.Equal(1, (int)station.GetType().GetMethod(method).Invoke(station, new object[] { "U3" }));
            Assert.Contains("Processor ST upload OK.", Text(station, "TbLog"));
        }
        Assert.EndsWith(@"C:\Pracovni\AT\Tempfiles\fw_0102.hex 0x08000000 -OB IWDG_SW=0 -OB RDP=1", ProgrammersLog().Last());
    }

    [Fact]
    public void NEC_exit_1_is_programmed_and_a_missing_firmware_file_is_an_error()
    {
        Rows("IC1;78K0 uPD78F0503.prm;ID_3;60");
        using (FormA4_CSC station = new FormA4_CSC())
        {
            Put(station, "error", true);
            Assert.Equal(1, station.UploadNEC("IC1"));
            Assert.Contains("Modul naprogramován", Text(station, "TbLog"));
            Assert.EndsWith("nec_p1.hex", ProgrammersLog().Last());
            File.Delete(Path.Combine(folder, "ID_3", "nec_p1.hex"));
            Assert.Equal(0, station.UploadNEC("IC1"));
            Assert.Contains("Nebyl nalezen programovací software", Text(station, "TbLog"));
        }
    }

    [Fact]
    public void RenesasE1_upload_is_OK_and_its_log_carries_the_PASS_phrase()
    {
        Rows("U1a;RL78 R5F104LE;ID_2;61");
        using (FormA4_CSC station = new FormA4_CSC())
        {
            Assert.Equal(1, station.UploadRenesasE1("U1a"));
            Assert.Contains("Autoprocedure(E.P) PASS", Text(station, "TbLog"));
        }
        Assert.EndsWith("main_p1.hex", ProgrammersLog().Last());
    }
}
