/*
 * Lists a fixed set of sound slots and lets the user play, replace or save the WAV data stored for
 * each slot. Activation loads only the byte lengths and builds one SoundFile per known id, so a
 * slot with no stored data still appears, with length zero. Play and download fetch the full bytes
 * through ReadSoundFile, which reports errors and empty data itself and returns null. Upload reads
 * a local file, checks its RIFF/WAVE header, writes it to the database, publishes a change message
 * and reloads the list. SetOwner must be called before activation.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.Sounds;

[Export(typeof(IReferenceSounds))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ReferenceSoundsViewModel : Document, IReferenceSounds
{
    private readonly IInfrastructure _infr;

    private IReferenceDataDocument _owner = null!;

    /// <summary>
    /// The slots shown and their display order. A stored id that is not in this list is never
    /// shown.
    /// </summary>
    private static readonly IReadOnlyList<int> KnownSoundIds = [1, 2, 10, 11, 12, 13];

    public string Title => "Звуки";

    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        private set => this.SetPropertyValue(ref _isBusy, value);
    }

    public BindableCollection<SoundFile> Sounds { get; } = [];

    [ImportingConstructor]
    public ReferenceSoundsViewModel(IInfrastructure infr) : base()
    {
        _infr = infr;
        DisplayName = Title;
    }


    public IReferenceSection SetOwner(IReferenceDataDocument owner)
    {
        _owner = owner;
        return this;
    }





    protected override void OnActivate()
    {
        base.OnActivate();
        LoadSounds();
    }

    public async void PlaySound(SoundFile? sound)
    {
        if (sound == null)
            return;

        var bytes = await ReadSoundFile(sound);
        if (bytes == null)
            return;

        try
        {
            // Awaited, so the catch sees playback errors. The await finishes only when playback
            // ends.
            await PlayWavAsync(sound.Id, bytes);
        }
        catch (Exception ex)
        {
            _owner.ShowToastError("Ошибка воспроизведения звука: " + ex.Message);
        }
    }

    public async void UploadSound(SoundFile? sound)
    {
        if (sound == null)
            return;

        string fileName;
        // Cancelling the file dialog ends the upload without a message.
        if (!_infr.TryGetOpenFileName("wav", "Wav|*.wav", null, out fileName!))
            return;

        byte[] bytes;
        try
        {
            bytes = System.IO.File.ReadAllBytes(fileName);
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
            return;
        }

        // Only the header is checked before the upload.
        if (!IsWavValid(bytes))
        {
            _owner.ShowToastError("Файл не является WAV-файлом");
            return;
        }

        try
        {
            // The slot's fixed Name is stored along with the new bytes.
            await _infr.DbService.UpdateSoundFile(sound.Id, sound.Name, bytes);
            await _infr.MqService.PublishSoundEdited(sound.Id, sound.Description);
            LoadSounds();
            _owner.ShowToast("Звук заменён, изменения вступят в силу при следующем входе в систему");
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    public async void DownloadSound(SoundFile? sound)
    {
        if (sound == null)
            return;

        var bytes = await ReadSoundFile(sound);
        if (bytes == null)
            return;

        string fileName;
        // The suggested file name is derived from the slot's Name and id.
        if (!_infr.TryGetSaveFileName("wav", "Wav|*.wav", sound.Name.SanitizeFileName(sound.Id.ToString()), out fileName!))
            return;

        try
        {
            System.IO.File.WriteAllBytes(fileName, bytes);
            _owner.ShowToast("Звук сохранён в файл " + fileName);
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    private async void LoadSounds()
    {
        IsBusy = true;
        Sounds.Clear();

        try
        {
            // Lengths are keyed by sound id. Ids missing from the result get length 0, which shows
            // as not set.
            var lengths = await _infr.DbService.GetAllSoundFilesLengths();
            var sounds = KnownSoundIds
                .Select(id => CreateSoundFile(id, lengths.TryGetValue(id, out var length) ? length : 0L))
                .ToList();

            Sounds.AddRange(sounds);
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task<byte[]?> ReadSoundFile(SoundFile sound)
    {
        byte[] bytes;
        try
        {
            bytes = await _infr.DbService.GetSoundFile(sound.Id);
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
            return null;
        }

        // Null and empty data are both treated as an unset sound.
        if (bytes == null || bytes.Length == 0)
        {
            _owner.ShowToastError("Звук «" + sound.Description + "» не задан");
            return null;
        }

        return bytes;
    }

    private static SoundFile CreateSoundFile(int soundId, long fileLength)
    {
        // Every id in KnownSoundIds has its own case; the last arm covers any other id.
        var (name, description) = soundId switch
        {
            1 => ("No connection", "Нет связи с сервером"),
            2 => ("Bell", "Сирена (не используется)"),
            10 => ("Event 0", "Тревога ОС"),
            11 => ("Event 1", "Тревога ПС2"),
            12 => ("Event 2", "Тревога ПС1"),
            13 => ("Event 3", "Тревога АС"),
            _ => ($"Sound {soundId}", $"Звук {soundId}"),
        };

        return new SoundFile
        {
            Id = soundId,
            Name = name,
            Description = description,
            FileLength = fileLength,
        };
    }

    private static bool IsWavValid(byte[]? bytes)
    {
        // Requires at least 12 bytes, with "RIFF" at bytes 0–3 and "WAVE" at bytes 8–11. Bytes 4–7
        // are not checked.
        return bytes != null && bytes.Length >= 12
            && bytes[0] == (byte)'R' && bytes[1] == (byte)'I' && bytes[2] == (byte)'F' && bytes[3] == (byte)'F'
            && bytes[8] == (byte)'W' && bytes[9] == (byte)'A' && bytes[10] == (byte)'V' && bytes[11] == (byte)'E';
    }

    private static Task PlayWavAsync(int id, byte[] bytes)
    {
        // PlaySync blocks, so it runs on a thread-pool thread to keep the UI responsive. The
        // stream and player are disposed only after playback ends.
        return Task.Run(() =>
        {
            using var stream = new System.IO.MemoryStream(bytes);
            using var player = new SoundPlayer(stream);
            player.PlaySync();
        });
    }
}
