using System;
using System.ComponentModel;

namespace ContManager
{
	/// <summary>
	/// States of object at SpecificSection - bit flags
	/// </summary>
	[Flags]
	public enum States : uint
	{ 
		BS_Alarm			=  (1 << 0),	// пожар
		BS_ExtFault			=  (1 << 1),	// неисправность внешняя (обрыв ДПЛС или объектового шлейфа)
		BS_IntFault			=  (1 << 2),	// неисправность внутренняя (неисправен модуль)
		BS_BadPower			=  (1 << 3),	// неготовность внешнего питания
		BS_Config			=  (1 << 4),	// внесены изменения в конфигурацию
		BS_Test				=  (1 << 5),	// проверка шлейфа (тест системы) 
		BS_Reset			=  (1 << 6),	// восстановление исходного состояния
		BS_Restart			=  (1 << 7),	// рестарт
		BS_RepAlarm			=  (1 << 8),	// повтор сигнал "пожар"
		BS_RepFault			=  (1 << 9),	// повтор неисправность
		BS_Manual			=  (1 << 10),	// ручное пуск активен (для прибора 3 типа)
		BS_Attension		=  (1 << 11),	// сигнал "внимание" (для прибора 3 типа)
		BS_Fire				=  (1 << 12),	// пожар-2 (для прибора 3 типа)
		BS_Start			=  (1 << 13),	// пуск (для прибора 3 типа)
		BS_Defire			=  (1 << 14),	// ДПУ (для прибора 3 типа)
		BS_DefireCompl		=  (1 << 15),	// ДПУ завершено (для прибора 3 типа)
		BS_Desmoke			=  (1 << 16),	// Дымоудаление
		BS_Inspection		=  (1 << 17),	// тревога "Постановка/Снятие"
		BS_ManStart			=  (1 << 18),	// Ручной пуск
		BS_DistStart		=  (1 << 19),	// Дистанционный пуск
		BS_ReservePower		=  (1 << 20),	// Переход на резервный источник питани

		BS_LinkCut			=  (1 << 21),	// Обрыв интерфейсного шлейфа
		
		BS_Reserv22			=  (1 << 22),	// Обрыв интерфейсного шлейфа - unused, reserved by above
		BS_Reserv23			=  (1 << 23),	// Обрыв интерфейсного шлейфа - unused, reserved by above
		BS_Reserv24			=  (1 << 24),	// Обрыв интерфейсного шлейфа - unused, reserved by above
		BS_Reserv25			=  (1 << 25),	// Обрыв интерфейсного шлейфа - unused, reserved by above
		BS_Reserv26			=  (1 << 26),	// Обрыв интерфейсного шлейфа - unused, reserved by above
		BS_Locked			=  (1 << 27),	// блокировка режима работы (только для таблицы расположения)
		BS_NoSound			=  (1 << 28),	// сигнализация звуковая выключена
		BS_NoConfig			=  (1 << 29),	// конфигурация прибора отсутствует
		BS_NoLink			=  (1 << 30),	// обрыв интерфейсного шлейфа (только для наборно-пусковых блоков)
		BS_UnitSpecific     =  (1u << 31)   // UnitMask alias
	}


	public enum WordView
	{
		ENormal = 0,
		EHex,
	}

    public enum FlagsType
    {
        // 16-bit 
        EWord,
        // 32-bit
        EDword,
        // 8-bit
        EBitfield,
        // string
        EString,
        // list
        EList,
    }


    // Parameter importance - used only for server simulation
    // 'secondary', 'fault' or 'cycling'
    public enum Importance
    {
        [Description("Неважно")]
        Low = 0,
        [Description("Важно")]
        Medium,
        [Description("Очень важно")]
        High
    }

	public enum EventType
	{
		ENorm = 0, 
		EMalfunction,
		EWarning,
		EFire,
	}

    public enum CompilerParamSource
    {
        EUnknown,
        EParam,
        EOutputName,
        EInputName,
    }

    public enum LinkDirection : byte
    {
        EUp = 0,
        EDown,
        ERight,
        ELeft,
    }

    public enum MergeType
    {
        ESingle = 0,
        EMin,
        EMax,
        ESum,
        EAllEqalToParam,
        EAnyEqalToParam,
        ESumEqalToParam,
        EAllGtThanParam,
        EAnyGtThanParam,
        ESumGtThanParam,
        EAllLtThanParam,
        EAnyLtThanParam,
        ESumLtThanParam,
    }

}
