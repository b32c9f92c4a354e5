/*
 * Covers page navigation, cape upload, image validation, selection and deletion, and the localized
 * mods list. The image helpers write only the few header bytes that IsValidImage reads, with a
 * chosen width and height, into a fresh temp folder each time.
 */
using EliteClient.Launcher.Services;
using EliteClient.Launcher.ViewModels;
using Xunit;

namespace EliteClient.Launcher.Tests;

public class CapesTests : LauncherTest
{
    /// <summary>Writes just the header bytes that the image check reads.</summary>
    private static string ImageFile(string name, byte[] header)
    {
        // A new subfolder per call keeps two files with the same name from overwriting each other.
        var path = Path.Combine(Directory.CreateTempSubdirectory("elite-cape-").FullName, name);
        File.WriteAllBytes(path, header);
        return path;
    }

    /// <summary>
    /// Width and height are written high byte first, so 1025 becomes 0x04, 0x01. The helper is
    /// internal so that PlayTests can save a cape too.
    /// </summary>
    internal static string Png(int width, int height) => ImageFile("cape.png",
    [
        0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52,
        0, 0, (byte)(width >> 8), (byte)width, 0, 0, (byte)(height >> 8), (byte)height,
    ]);

    /// <summary>
    /// Here the low byte comes first, so width 64 is written as 0x40, 0x00.
    /// </summary>
    private static string Gif(int width, int height) => ImageFile("cape.gif",
        [(byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a', (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8)]);

    /// <summary>An ordinary JFIF APP0 segment to skip, then the frame header with the size.</summary>
    private static string Jpg(int width, int height) => ImageFile("cape.jpg",
    [
        0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0,
        0xFF, 0xC0, 0, 11, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0,
    ]);

    [Fact]
    public void NavigationShowsEachPage()
    {
        var main = new MainViewModel();
        Assert.Same(main.Play, main.CurrentPage);

        // nowhere is not a page name and must fall back to the play page.
        foreach (var (name, page) in new (string, object)[]
                 { ("account", main.Account), ("capes", main.Capes), ("mods", main.Mods), ("settings", main.Settings), ("nowhere", main.Play) })
        {
            main.NavigateToCommand.Execute(name);
            Assert.Same(page, main.CurrentPage);
        }

        // The play page's login command reaches the account page through RequestNavigateToAccount.
        main.Play.LoginCommand.Execute(null);
        Assert.Same(main.Account, main.CurrentPage);
    }

    [Fact]
    public async Task UploadStoresAndSelectsTheCape()
    {
        var main = new MainViewModel();
        await main.InitializeAsync();
        Assert.False(main.Capes.HasCapes);

        // What UploadCapeCommand does with the chosen file.
        new CapeService(main.SettingsService).SaveCape(Png(64, 32), "red");
        // The list is reread from disk, and the only saved cape comes back already selected, with
        // its path in SelectedCapePath.
        await main.Capes.LoadCapesAsync();

        var cape = Assert.Single(main.Capes.Capes);
        Assert.Equal(("red", true), (cape.Name, cape.Selected));
        Assert.True(main.Capes.HasCapes);
        Assert.Equal(cape.Path, main.SettingsService.Settings.SelectedCapePath);
    }

    [Fact]
    public void UploadTakesPngJpgGifUpTo1024AndRefusesTheRest()
    {
        var capes = new CapeService(new SettingsService());

        // 1024 on a side passes and 1025 fails, so the limit is inclusive; the three formats are
        // told apart by their content.
        Assert.True(CapeService.IsValidImage(Png(1024, 1024)));
        Assert.True(CapeService.IsValidImage(Gif(64, 32)));
        Assert.True(CapeService.IsValidImage(Jpg(64, 32)));
        Assert.False(CapeService.IsValidImage(Png(1025, 32)));
        Assert.False(CapeService.IsValidImage(Gif(32, 1025)));
        Assert.False(CapeService.IsValidImage(Jpg(2048, 32)));
        // A text file named .png is refused by its content, and SaveCape throws rather than
        // storing it. Neither refused upload leaves a cape behind.
        Assert.Throws<InvalidDataException>(() => capes.SaveCape(ImageFile("notes.png", "just some text"u8.ToArray()), "notes"));
        Assert.Throws<InvalidDataException>(() => capes.SaveCape(Png(2000, 2000), "huge"));
        Assert.Empty(capes.GetCapes());
    }

    [Fact]
    public async Task SelectAndDeleteCapesAndTheListSurvivesRestart()
    {
        var main = new MainViewModel();
        var service = new CapeService(main.SettingsService);
        var red = service.SaveCape(Png(64, 32), "red");
        var blue = service.SaveCape(Png(64, 32), "blue");
        await main.Capes.LoadCapesAsync();

        main.Capes.SelectCapeCommand.Execute(red);
        Assert.True(main.Capes.Capes.Single(c => c.Path == red).Selected);
        Assert.False(main.Capes.Capes.Single(c => c.Path == blue).Selected);

        // Deleting the selected cape also clears SelectedCapePath.
        await main.Capes.DeleteCapeCommand.ExecuteAsync(red);
        Assert.Equal([blue], main.Capes.Capes.Select(c => c.Path));
        Assert.Null(main.SettingsService.Settings.SelectedCapePath);

        // A restarted view model lists only blue, so the deletion reached the disk.
        var restarted = new MainViewModel();
        await restarted.InitializeAsync();
        Assert.Equal([blue], restarted.Capes.Capes.Select(c => c.Path));
    }

    [Fact]
    public void ModsListFollowsTheLanguage()
    {
        var mods = new MainViewModel().Mods;
        // The list has 16 entries. The first is checked in English and the second in German on the
        // same list instance, so names and descriptions follow the language without the list being
        // rebuilt.
        Assert.Equal(16, mods.Mods.Count);
        Assert.Equal(("FPS", "Shows the current FPS"), (mods.Mods[0].Name, mods.Mods[0].Description));

        LocalizationService.Instance.SetLanguage("de");

        Assert.Equal(("Hitboxen", "Zeigt die Hitboxen aller Entities an"), (mods.Mods[1].Name, mods.Mods[1].Description));
    }
}
