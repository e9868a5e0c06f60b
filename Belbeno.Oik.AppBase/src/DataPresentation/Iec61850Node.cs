using Caliburn.Micro;

using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using AutoMapper;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Узел структуры поиска ЛС (обобщающий класс)
    /// </summary>
    public class Iec61850Node
    {
        /// <summary>
        /// Null-forgiving initializers: Id and Children are expected to be set by the mapper, not
        /// by the constructor.
        /// </summary>
        public string Id { get; set; } = null!;

        public BindableCollection<Iec61850Node> Children { get; set; } = null!;

        /// <summary>
        /// The base class has no name of its own; each level overrides it to build a caption from
        /// Id.
        /// </summary>
        public virtual string Name { get; }
    }

    /// <summary>
    /// Подстанция (корневой узел структуры поиска)
    /// </summary>
    public class Iec61850Substation : Iec61850Node
    {
        /// <summary>
        /// With Id "5" the caption reads "Подстанция 5".
        /// </summary>
        public override string Name => $"Подстанция {Id}";
    }

    /// <summary>
    /// Уровень напряжения
    /// </summary>
    public class Iec61850Voltage : Iec61850Node
    {
        /// <summary>
        /// Both the id and the object reference to the parent are kept, so the mapper has to fill
        /// both for the tree to stay consistent.
        /// </summary>
        public string SubstationId { get; set; } = null!;

        public Iec61850Substation Substation { get; set; } = null!;

        public override string Name => $"Уровень напряжения {Id}";
    }

    /// <summary>
    /// Присоединение
    /// </summary>
    public class Iec61850Bay : Iec61850Node
    {
        public string SubstationId { get; set; } = null!;

        public Iec61850Substation Substation { get; set; } = null!;

        public string VoltageId { get; set; } = null!;

        public Iec61850Voltage Voltage { get; set; } = null!;

        public override string Name => $"Присоединение {Id}";
    }

    /// <summary>
    /// Логическое устройство
    /// </summary>
    public class Iec61850Ln : Iec61850Node
    {
        /// <summary>
        /// Only parent ids are kept, with no object references, unlike the bay and voltage levels.
        /// </summary>
        public string SubstationId { get; set; } = null!;

        public string VoltageId { get; set; } = null!;

        public string BayId { get; set; } = null!;

        // этот объект является и листом и узлом, поэтому переопределим имя
        public override string Name => Id;
    }

    /// <summary>
    /// Элемент данных логического устройства
    /// </summary>
    public class Iec61850LnDataAttribute
    {
        /// <summary>
        /// Обобщающее название логического устройства
        /// </summary>
        public string Ln { get; set; } = null!;

        /// <summary>
        /// Обобщающее название DataObject
        /// </summary>
        public string? Do { get; set; } 

        /// <summary>
        /// Полное имя DataObject
        /// </summary>
        public string? DoCaption { get; set; }

        /// <summary>
        /// Обобщающее название DataAttribute
        /// </summary>
        public string? Da { get; set; }

        /// <summary>
        /// Полное имя DataAttribute
        /// </summary>
        public string? DaCaption { get; set; }

        /// <summary>
        /// Место телеметрии, к которому относится данный атрибут
        /// </summary>
        public TmAddr TmAddr { get; set; }

        /// <summary>
        /// Индекс, под которым место телеметрии сохранено в БД
        /// </summary>
        public int Tma { get; set; }
        
        /// <summary>
        /// Тип, под которым место телеметрии сохранено в БД
        /// </summary>
        public int TmType { get; set; }

        /// <summary>
        /// Обобщающее имя элемента данных
        /// </summary>
        public string FullName => $"{Ln}${Do}${Da}";
        
        /// <summary>
        /// Полное название элемента данных
        /// </summary>
        public string FullCaption => DoCaption + " / " + DaCaption;
    }

    /// <summary>
    /// Профиль отображения структуры с данными о структуре ЛС
    /// </summary>
    public class Iec61850MapProfile : Profile
    {
        /// <summary>
        /// IncludeBase makes each derived map inherit the Id and Children rules from the node map,
        /// so children are mapped to their concrete node types.
        /// </summary>
        public Iec61850MapProfile()
        {
            CreateMap<Iec61850NodeDto, Iec61850Node>();
            CreateMap<Iec61850SubstationDto, Iec61850Substation>()
                .IncludeBase<Iec61850NodeDto, Iec61850Node>();
            CreateMap<Iec61850VoltageDto, Iec61850Voltage>()
                .IncludeBase<Iec61850NodeDto, Iec61850Node>();
            CreateMap<Iec61850BayDto, Iec61850Bay>()
                .IncludeBase<Iec61850NodeDto, Iec61850Node>();
            CreateMap<Iec61850LnDto, Iec61850Ln>()
                .IncludeBase<Iec61850NodeDto, Iec61850Node>();

            // The reverse maps have no IncludeBase, so each derived type is mapped from its own
            // properties only.
            CreateMap<Iec61850Node, Iec61850NodeDto>();
            CreateMap<Iec61850Substation, Iec61850SubstationDto>();
            CreateMap<Iec61850Voltage, Iec61850VoltageDto>();
            CreateMap<Iec61850Bay, Iec61850BayDto>();
            CreateMap<Iec61850Ln, Iec61850LnDto>();
        }
    }    
}
