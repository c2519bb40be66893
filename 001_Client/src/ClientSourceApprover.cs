using System;
using System.Linq;

namespace Client
{
	/// <summary>Проверяет источник установки клиента на подлинность.</summary>
	public static class ClientSourceApprover
	{
		/// <summary>Идентификатор проверяемого пакета</summary>
		private static string approvedPackageName = "com.Dalrevik.BattleInstinct";

		/// <summary>Источники установщика проверяемого пакета</summary>
		private static string[] approvedPackageInstallers = new []
		{
			"com.android.vending",
			"com.google.android.packageinstaller",
			"com.android.packageinstaller",
			"com.miui.packageinstaller",
			"com.samsung.android.packageinstaller",
		};

		/// <summary>
		/// Computed once on first access to the class; an installer name that Unity returns as null
		/// is compared as an empty string and matches no entry.
		/// </summary>
		static ClientSourceApprover()
		{
			string packageName = UnityEngine.Application.identifier;
			string packageInstallerName = UnityEngine.Application.installerName ?? String.Empty;

			// Both the package identifier and the installer must match exactly, case-sensitive.
			IsClientSourceApproved =
				packageName.Equals(approvedPackageName) &&
				approvedPackageInstallers.Any((approvedName) => approvedName.Equals(packageInstallerName));
		}

		/// <summary>Флаг, определяющий что клиент был установлен на устройство из утвержденного источника.</summary>
		public static bool IsClientSourceApproved { get; }
	}
}
