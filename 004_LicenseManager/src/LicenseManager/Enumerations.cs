/*
 * Declares public enums for the form of a license file and its product, and internal enums for
 * value kinds, access levels, parameter flags, opcode kinds, handler kinds and constant levels.
 */
using System;

namespace LicenseManager {
	#region Enumerations
	public enum LicenseFileCreationType {
		Encoded,
		Plain
	}
	public enum ProductType {
		RobotWare,
		BootServer,
		AddIn
	}
	#endregion Enumerations
}
namespace Babel.Stub.Msil {
	using System;
	using System.Reflection.Emit;

	enum ValueKind {
		Empty, Integer, Float, Reference
	}
    struct StackSlot {
		public ValueKind Kind;
		public Object Payload;
	}

    enum AccessLevel {
        Public = 1,
        Private = 2
    }
    [Flags]
    enum ParameterFlags {
        /// <summary>
        /// Mask covers the low three bits, which hold one value from 0 to 6; the values from 0x10
        /// up lie outside the mask.
        /// </summary>
        Mask = 0x7,
        None = 0,
        ByRef = 0x1,
        Out = 0x2,
        In = 0x3,
        Optional = 0x4,
        HasDefault = 0x5,
        Variadic = 0x6,
        Reserved4 = 0x10,
        Reserved5 = 0x20,
        Reserved6 = 0x40,
        Reserved7 = 0x80,
    }

	enum OpCodeKind : byte {
		Code0, Code1, Code2, Code3, Code4, Code5, Code6, Code7, Code8, Code9, Code10, Code11, Code12, Code13, Code14,
		Code15, Code16
	}

	enum ExceptionHandlerKind {
		Catch = 0,
		Filter = 1,
		Fault = 2,
		Finally = 4
	}

	enum ConstantLevel {
		Level0 = 0, Level1, Level2, Level3, Level4
	}
}
