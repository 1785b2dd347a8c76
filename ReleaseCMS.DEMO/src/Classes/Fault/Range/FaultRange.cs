/*
 * Scores a fault by six yes-or-no criteria: time match, ATA match, presence in other flights,
 * origin by ATA, actual logic and presence in best practice. Each flag's setter adjusts Range only
 * when the flag really changes, by one for most flags and by three for IsInBestPractice. All flags
 * start false and Range starts at zero, so Range always equals the number of true flags plus two
 * more when IsInBestPractice is true. The class raises no change notifications, so bound views do
 * not see updates on their own.
 */
using BSTO.Domain.Enums;

namespace ReleaseCMS.DEMO.Classes.Fault.Range
{
    public class FaultRange
    {
        /// <summary>Информация о неисправности</summary>
        private readonly ComplexInfo.FaultComplexInfo _Fault;
        /// <summary>Время совпадает</summary>
        private bool _Time;
        /// <summary>Совпадает АТА</summary>
        private bool _AtaEquals;
        /// <summary>Найдена в других полетах</summary>
        private bool _FoundInOtherFlyghts;
        /// <summary>Возникновение прогамируется</summary>
        private bool _OriginByAta;
        /// <summary>Фактическя логика</summary>
        private bool _ActualLogic;
        /// <summary>Находиться в памятке</summary>
        private bool _IsInBestPractice;
        /// <summary>Ранг колизии</summary>
        private int _Range;

        /// <summary>Информация о неисправности</summary>
        public ComplexInfo.FaultComplexInfo Fault => _Fault;

        /// <summary>Время совпадает</summary>
        public bool Time
        {
            get => _Time;
            set
            {
                // UpdateRange runs before the field is stored and only on a real change, so
                // setting the same value twice counts once: false to true adds 1, true to false
                // subtracts 1.
                if (_Time != value)
                    UpdateRange(value);
                _Time = value;
            }
        }

        /// <summary>Совпадает АТА</summary>
        public bool AtaEquals
        {
            get => _AtaEquals;
            set
            {
                if (_AtaEquals != value)
                    UpdateRange(value);
                _AtaEquals = value;
            }
        }

        /// <summary>Найдена в других полетах</summary>
        public bool FoundInOtherFlyghts
        {
            get => _FoundInOtherFlyghts;
            set
            {
                if (_FoundInOtherFlyghts != value)
                    UpdateRange(value);
                _FoundInOtherFlyghts = value;
            }
        }

        /// <summary>Возникновение прогамируется</summary>
        public bool OriginByAta
        {
            get => _OriginByAta;
            set
            {
                if (_OriginByAta != value)
                    UpdateRange(value);
                _OriginByAta = value;
            }
        }

        /// <summary>Фактическя логика</summary>
        public bool ActualLogic
        {
            get => _ActualLogic;
            set
            {
                if (_ActualLogic != value)
                    UpdateRange(value);
                _ActualLogic = value;
            }
        }

        /// <summary>Находиться в памятке</summary>
        public bool IsInBestPractice
        {
            get => _IsInBestPractice;
            set
            {
                if (_IsInBestPractice != value)
                {
                    // Adds or removes 1 through UpdateRange and 2 more here, so this flag is worth
                    // 3 in total.
                    UpdateRange(value);
                    if (value)
                        Range += 2;
                    else
                        Range -= 2;
                }
                _IsInBestPractice = value;
            }
        }

        /// <summary>Ранг колизии</summary>
        public int Range { get => _Range; private set => _Range = value; }


        /// <summary>Конструктор динамического класса ранга колизии</summary>
        /// <param name="fault">Информация о неисправности</param>
        /// <param name="In30SecondsTimeRange">Время совпадает</param>
        /// <param name="IsOriginByAta">Возникновение прогамируется</param>
        /// <param name="IsFoundInOtherFlyghts">Найдена в других полетах</param>
        /// <param name="IsAtaEquals">Совпадает АТА</param>
        /// <param name="IsActualLogic">Фактическя логика</param>
        /// <param name="InBestPractice">Находиться в памятке</param>
        public FaultRange(
            ComplexInfo.FaultComplexInfo fault,
            bool In30SecondsTimeRange,
            bool IsAtaEquals,
            bool IsFoundInOtherFlyghts,
            bool IsOriginByAta,
            bool IsActualLogic,
            bool InBestPractice)
        {
            // Flags are applied through their setters starting from false, so only true arguments
            // raise Range. Example: time, ATA match and best practice true with the rest false
            // give 1 + 1 + 3 = 5; all six true give 8.
            _Fault                = fault;

            Time                  = In30SecondsTimeRange;
            AtaEquals             = IsAtaEquals;
            FoundInOtherFlyghts   = IsFoundInOtherFlyghts;
            OriginByAta           = IsOriginByAta;
            ActualLogic           = IsActualLogic;
            IsInBestPractice      = InBestPractice;
        }

        /// <summary>
        /// Callers pass the flag's new value: true adds one and false subtracts one.
        /// </summary>
        private void UpdateRange(bool Increment)
        {
            if (Increment) 
                Range++;
            else
                Range--;
        }

    }
}
