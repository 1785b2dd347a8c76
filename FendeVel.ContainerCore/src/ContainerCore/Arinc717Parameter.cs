using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using MathCore.Annotations;

namespace FendeVel.ContainerCore;

/// <summary>
/// An ARINC 717 recorded parameter: which 12-bit words of a frame hold it, which bit range, sign
/// and scaling turn a word into an engineering value.
/// </summary>
public class Arinc717Parameter : Parameter
{
    private int    _MSB = 12;
    private int    _LSB = 1;
    private bool[] _Subframes = [true, true, true, true];
    private int[]  _Words = new int[1];

    private ushort _Mask;
    private ushort _SignMask;

    private bool _Signed;

    private int _SuperFrame;

    private double _Resolution = 1;

    /// <summary>
    /// Setting MSB recomputes the mask from the current LSB, and the sign mask from MSB, so set LSB
    /// before MSB when both change.
    /// </summary>
    public int MSB
    {
        get => _MSB;
        set
        {
            _MSB = value;
            int range = _MSB - _LSB + 1;
            // A range of 0 yields an empty mask; a negative range leaves the previous mask in
            // place.
            if (range >= 0) _Mask = (ushort)((1 << range) - 1);
            // The sign bit is the MSB itself, counted from bit 1; for MSB = 12 the sign mask is
            // 0x800.
            if (_MSB >= 1) _SignMask = (ushort)(1                 << (_MSB - 1));
        }
    }

    public int LSB
    {
        get => _LSB;
        set
        {
            _LSB = value;
            var range = _MSB - _LSB + 1;
            // Unlike MSB, a zero range leaves the old mask unchanged here.
            if (range > 0) _Mask = (ushort)((1 << range) - 1);
        }
    }

    public bool[] Subframes { get => _Subframes; set => _Subframes = value; }

    [XmlIgnore] public List<PostHandling> Handlers { get; set; } = [];

    [NotNull] public int[] Words { get => _Words; set => _Words = value; }

    public bool Signed { get => _Signed; set => _Signed = value; }

    public bool IsSuperframe { get; set; }

    public int SuperFrame { get => _SuperFrame; set => _SuperFrame = value; }

    public double Resolution { get => _Resolution; set => _Resolution = value; }

    public Arinc717Parameter() { }

    public Arinc717Parameter(string InitStr)
        : this()
    {
        Subframes = new bool[4];
        LoadRPfromTxtString(in InitStr);
        Handlers = [];
    }

    /// <summary>Получить данные из одного слова</summary>
    /// <param name="Word">Слово данных</param>
    /// <returns>Значение слова, умноженное на коэффициент преобразования</returns>

    public double GetValueFromDataWord(in ushort Word)
    {
        // The field is shifted down so that LSB becomes bit 0, then masked to its width; for LSB =
        // 3, MSB = 10 and word 0x3FC the value is 0xFF.
        var Value = Signed && (Word & _SignMask) != 0
            ? -((~((Word >> (LSB - 1)) - 1)) & _Mask)
            : (Word >> (LSB - 1)) & _Mask;

        // BCD reads three decimal digits from the low twelve bits of the field: 0x123 becomes 123
        // before scaling.
        if(Type == ParameterType.BCD)
        {
            var right = (Value & 0x00F);
            var left = (Value & 0x0F0) >> 4;
            var high = (Value & 0xF00) >> 8;
            return ((high * 100) + (left * 10) + right) * Resolution;
        }

        return Value * Resolution;
    }

    /// <summary>
    /// Yields one registration per configured word; the time is the frame index plus the word's
    /// byte offset as a fraction of the frame, so later words in a frame get later times.
    /// </summary>
    public IEnumerable<Registration> GetValues(byte[] Frame, int FrameIndex)
    {
        foreach(var word in _Words)
        {
            // Words hold zero-based word numbers and each word takes two bytes of the frame; a
            // word whose two bytes run past the end of the frame makes BitConverter throw.
            var wordAddress = word * 2;
            var wordValue = BitConverter.ToUInt16(Frame, wordAddress);
            yield return new Registration(
                FrameIndex + (float)wordAddress / Frame.Length,
                GetValueFromDataWord(wordValue));
        }
    }

    /// <summary>Загружает параметры по инициализирующей строке из таблицы триграммы</summary>
    /// <remarks>
    /// <para>Приставка автомата</para>
    /// <para>	Слова МК кадра Shift-16</para>
    /// <para>	Отсечка бит для выбора слова</para>
    /// <para>Номер подкадра (1, 2, 3, 4 или Все)</para>
    /// <para>	Биты в слове (старший, младший)</para>
    /// <para>	Способ расчета параметра -  все необходимое для интеропретатора:</para>
    /// <para>	-	ранние алгоритмы триграммы</para>
    /// <para>	-	вычисления, пересчет</para>
    /// <para>	-	относится ли параметр к ВД????? к ВД добавляется позиция в состояниии</para>
    /// <para>	Номер промежуточного контейнера</para>
    /// <para>	Номер группы параметров в контейнере</para>
    /// <para>	Номер параметра в группе.</para>
    /// <para>	Номер параметра подсчитывается для каждого цикла и не сбрасывается от цикла к циклу.Нумерация параметров идентична алгоритму интерпретатора.</para>
    /// <para>	На выходе формируется 3 файла со следующими именами:</para>
    /// <para>		 PC_Param_All.csv – список всех параметров считываемых бортовым регистратором с указанием позиции в разрезе всего цикла;</para>
    /// <para>		Fail_Param.csv – список параметров информирующих об отказах с указанием позиций;</para>
    /// <para>		Other_Param.csv – список всех остальных параметров с указанием позиций.</para>
    /// <para>Коэффициент преобразования слова</para>
    /// <para>Единицы Измерения Русский</para>
    /// <para>Единицы Измерения Английский</para>
    /// <para>Графический контроль</para>
    /// </remarks>
    /// <param name="Data">Инициализирующая строка</param>

    private bool LoadRPfromTxtString(in string Data)
    {
        static string Read(string[] parts, int index)
        {
            if(index < 0 || index >= parts.Length) return string.Empty;
            return parts[index].Trim();
        }
        // Returns an empty string for any column past the end of the row, so short rows leave
        // fields empty rather than failing.
        static string GetSubString(string[] @str, in int @Index) => Index >= 0 && Index < str.Length ? @str[Index].Trim() : "";

        var ch3 = false;
        // Columns are tab-separated; the indexes below are zero-based and differ from the
        // numbering in the trailing remarks.
        var String = Data.Trim().Split('\t');
        var WordsStr = Read(String, 11);
        var lsbstr = Read(String, 10);
        var msbstr = Read(String, 9);
        var name = Read(String, 3);
        var Subframes1234 = Read(String, 8);

        var Valid = true;

        // Missing bits, words or subframes only mark the row invalid; parsing still goes on with
        // defaults so the parameter exists.
        if(msbstr.Length == 0 || lsbstr.Length == 0 || WordsStr.Length == 0 || Subframes1234.Length == 0)
        {
            Trace.TraceError($"ERROR. {name} cannot be initialized due to fatal error in Mask or Word or Subframes");
            Valid = false;
        }
        // 0
        ID = int.TryParse(GetSubString(String, 0), out var tid) ? tid : 0;
        // 1
        GroupID = int.TryParse(GetSubString(String, 1), out var index) ? index : 0;
        // 2 Rus Name
        NameRus = name;
        // 3 Eng Name
        NameEng = GetSubString(String, 5);
        // 4 Comment
        CommentRus = GetSubString(String, 4);
        // 5 Comment Eng
        CommentEng = GetSubString(String, 6);
        // 6 Type
        var typeStr = GetSubString(String, 2).ToUpper();
        switch (typeStr)
        {
            case "DISC":
            case "FAIL":
            case "HEALTH":
                Type = ParameterType.Discrete;
                NeedInterpolate = false;
                break;
            default:
                if(typeStr.Contains("BIN")) Type = ParameterType.Binary;
                else if(typeStr.Contains("BCD")) Type = ParameterType.BCD;
                else if(typeStr.Contains("TEXT")) Type = ParameterType.Text;
                else if(typeStr.Contains("PARTED")) Type = ParameterType.Binary;
                else
                {
                    Trace.TraceError($"Error in [{Name}]. Unknown type");
                    Valid = false;
                    Type = ParameterType.Binary;
                }
                break;
        }

        // These flags are checked on the whole type text, so a type such as "BIN NI" gets both
        // Binary and no interpolation.
        if(typeStr.Contains("NI")) NeedInterpolate = false;
        if(typeStr.Contains("AUX")) IsAUX = true;
        // 13, Signed?
        Signed = string.Equals(GetSubString(String, 7), "S", StringComparison.OrdinalIgnoreCase);
        //7 - Subframes
        if(string.Equals(Subframes1234, "Все", StringComparison.OrdinalIgnoreCase))
            for(int i = 0; i < Subframes.Length; i++)
                Subframes[i] = true;
        else
        {
            // Each digit found anywhere in the text switches on that subframe; flags set earlier
            // are never cleared here.
            if(Subframes1234.Contains('1')) Subframes[0] = true;
            if(Subframes1234.Contains('2')) Subframes[1] = true;
            if(Subframes1234.Contains('3')) Subframes[2] = true;
            if(Subframes1234.Contains('4')) Subframes[3] = true;
        }
        if(!Subframes.Any(v => v))
        {
            Trace.TraceError($"Error in [{Name}]. No subframes provided");
            Valid = false;
        }
        //9 - LSB
        ch3 |= byte.TryParse(msbstr, out var tmsbb);
        // Column 9 is stored as LSB and column 10 as a bit count, from which MSB is computed next.
        LSB = tmsbb;
        //10 - MSB
        ch3 |= byte.TryParse(lsbstr, out var tlsbb);
        MSB = tlsbb;
        // MSB = LSB + count - 1; LSB 3 with a count of 8 gives MSB 10.
        MSB += LSB - 1;
        // The check only fails when both columns failed to parse, since either success sets the
        // flag.
        if(!ch3)
        {
            Trace.TraceError($"Error in [{Name}]. Cannot Parse LSB or MSB");
            Valid = false;
            LSB = 1;
            MSB = 12;
        }

        // Bits are numbered 1 to 12 within a word; anything outside this falls back to the full
        // word.
        if(LSB <= 0 || LSB > 12 || MSB < LSB || MSB > 12)
        {
            Trace.TraceError($"Error in [{Name}]. MSB, LSB out of range");
            Valid = false;
            LSB = 1;
            MSB = 12;
        }
        //11 - WORDS
        if(!WordsStr.Contains('('))
        {
            var parts = WordsStr.Split(',');
            var strs = parts.Where(s => int.TryParse(s, out _)).ToArray();
            if(strs.Length != parts.Length)
            {
                Trace.TraceError($"Error in [{Name}]. Cannot parse words");
                Valid = false;
            }
            Words = new int[strs.Length];
            for(var i = 0; i < strs.Length; i++)
            {
                int.TryParse(strs[i], out var sw);
                // Word numbers in the table are one-based; entries that fail to parse are skipped.
                Words[i] = sw - 1;
            }
            IsSuperframe = false;
        }
        else
        {
            // Superframe form "word(superframe)": only one word, with the superframe number in the
            // parentheses. A word number that fails to parse leaves no word.
            var strs = WordsStr.Split('(');
            Words = int.TryParse(strs[0].Trim(['(', ')']), out var word) ? [word - 1] : [];
            int.TryParse(strs[1].Trim(['(', ')']), out var superframe);
            SuperFrame = superframe;
            IsSuperframe = true;
        }
        var subFramesCount = Subframes.Count(v => v);

        if(Words.Length == 0)
        {
            Trace.TraceError($"Error in [{Name}]. No words provided");
            Valid = false;
        }
        else
        {
            // Samples per frame cycle: words times active subframes over four, e.g. 2 words in 2
            // subframes gives 1.
            Frequency = (float)Words.Length * subFramesCount / 4f;
            // A superframe parameter appears once every 16 frames.
            if(SuperFrame != 0) Frequency /= 16;
        }
        //14 - Resolution
        Resolution = SafeConverter.ToDoubleSafe(GetSubString(String, 12).Trim());
        if(Resolution.Equals(0))
        {
            Trace.TraceError($"Error in [{Name}]. Cannot parse resolution");
            Resolution = 1; //Default
        }
        // Discrete values are taken from the raw bits without scaling.
        if(IsDiscrete) Resolution = 1;

        //15
        PhUnitEng = PhUnitRus = GetSubString(String, 13).Trim();

        //16
        var handling = GetSubString(String, 14).Trim();
        HandlePlot(in handling);

        //17
        Mark = GetSubString(String, 15).Trim();

        if(!Valid) Trace.TraceError($"ERROR. {Name} was not properly initialized.");
        else Trace.WriteLine($"{Name} was successfully initialized.");

        return Valid;
    }

    public override Parameter CopyFrom(Parameter Source)
    {
        // Throws InvalidCastException when the source is a different parameter kind.
        var Source1 = (Arinc717Parameter)Source;
        Handlers = Source1.Handlers.Select(h => h.CloneObject()).ToList();
        // MSB is copied before LSB, so the masks are rebuilt with this object's old LSB and can
        // differ from the source.
        MSB      = Source1.MSB;
        LSB      = Source1.LSB;
        Words    = Source1.Words.CloneObject();
        Subframes = Source1.Subframes.CloneObject();
        Signed         = Source1.Signed;
        IsSuperframe   = Source1.IsSuperframe;
        SuperFrame     = Source1.SuperFrame;
        Resolution     = Source1.Resolution;
        return base.CopyFrom(Source);
    }

    public override Parameter Clone() => new Arinc717Parameter().CopyFrom(this);
}
