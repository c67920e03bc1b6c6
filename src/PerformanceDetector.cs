/*
 * Picks a graphics quality level, LOD bias, target frame rate and coarse performance level for the
 * running device, applies them through QualitySettings and Application, and writes them to
 * PlayerPrefs. calculatePerformanceLevel first applies the inspector fallback. If a JSON config
 * with a "d" list is assigned, a coroutine then gets the device year class and walks that list's
 * entries in order, each entry supplying settings when one of its filters matches the device. A
 * bit mask of outstanding settings lets each setting take the first value offered after the mask
 * is reset. Completion, reached when the last bit clears or when the scan ends, fires
 * onDetectionComplete once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;

/// <summary>
/// Singleton component: all detection state lives in fields of the one instance, and completion
/// destroys the children of its GameObject.
/// </summary>
public class PerformanceDetector : SingletonMonoBehaviour<PerformanceDetector> 
{
	//We are just going to use one config file here
	public TextAsset _config;
		
	/// <summary>
	/// Inspector-set values applied before any config entry is read; they stay in force for every
	/// setting that no matching entry supplies.
	/// </summary>
	[System.Serializable]
	public class Settings
	{
		public PerformanceLevel performance;
		public int qualityLevel;
		public float lodBias;
		
		/// <summary>
		/// The value goes straight to Application.targetFrameRate, where -1 means the platform's
		/// default rate.
		/// </summary>
		[Range(-1, 60)]
		public int targetFPS = 60;
	}
	public Settings fallbackSetting;

	/// <summary>
	/// Names are parsed case-sensitively with Enum.Parse from config strings and PlayerPrefs, so
	/// "LOW" is accepted but "low" throws.
	/// </summary>
	public enum PerformanceLevel
	{
		UNKNOWN,
		LOW,
		MEDIUM,
		HIGH
	}

	// 1: PERFORMANCE_LEVEL ; 2: TARGET_FRAMERATE ; 4: QUALITY_LEVEL ; 8: LOD_BIAS
	public enum PerformanceSetting
	{
		/// <summary>
		/// Bit flags combined in _outstandingSettings; the member names also serve as keys in a
		/// config entry's "settings" object and as PlayerPrefs keys.
		/// </summary>
		PERFORMANCE_LEVEL = 1 << 0,
		TARGET_FRAMERATE = 1 << 1,
		QUALITY_LEVEL = 1 << 2,
		LOD_BIAS = 1 << 3,
	}
	
	//Facebook YearClass key
	const string YEAR_CLASS_KEY = "YearClass";

	public PerformanceLevel performanceLevel { get; private set; }
	public int qualityLevel { get; private set; }
	public float lodBias { get; private set; }
	public int targetFPS { get; private set; }
	public float profiledFPS { get; private set; }
	
	/// <summary>
	/// The config's "d" array, where each element is an object holding "filters" and "settings"; it
	/// is dropped on completion.
	/// </summary>
	private List<object> _saveData;
	
	//Using "switch" technique to determine how many calculation needed
	int _outstandingSettings = 0;
	/// <summary>
	/// Set while the year class is awaited from Java; initAndCalculate waits frame by frame until
	/// yearClassCalculated clears it.
	/// </summary>
	bool _yearCalPending = false;
	
	/* This can be called before or after this singleton is loaded by using a config
	 */
	public void calculatePerformanceLevel()
	{
		// With every bit set, each fallback call below passes the mask test and is applied and
		// stored. Clearing four bits from -1 leaves the mask nonzero, so isComplete stays false
		// here.
		_outstandingSettings = -1;
		
		//Setting fallback first
		applySetting(PerformanceSetting.PERFORMANCE_LEVEL, fallbackSetting.performance.ToString());
		applySetting(PerformanceSetting.QUALITY_LEVEL, fallbackSetting.qualityLevel);
		applySetting(PerformanceSetting.LOD_BIAS, fallbackSetting.lodBias);
		applySetting(PerformanceSetting.TARGET_FRAMERATE, fallbackSetting.targetFPS);
		
		// 1 + 4 + 8 + 2 = 15 reopens all four settings, so config entries can override the
		// fallback.
		_outstandingSettings = (int)PerformanceSetting.PERFORMANCE_LEVEL + 
			(int)PerformanceSetting.QUALITY_LEVEL +
			(int)PerformanceSetting.LOD_BIAS + 
			(int)PerformanceSetting.TARGET_FRAMERATE;
		
		// Without a config or a "d" key, nothing completes detection and only the fallback holds.
		// Since completion clears _config, a later call only reapplies the fallback.
		if(_config != null)
		{
			Dictionary<string, object> data = (Dictionary<string, object>)Json.Deserialize(_config.text);
			if(data.ContainsKey("d"))
			{
				bool b = true;
				_saveData = (List<object>)data["d"];
				if(b)
				{
					StartCoroutine(initAndCalculate());
				}
			}
		}
	}
	
	public int yearClass { get; private set; }
	
	IEnumerator initAndCalculate()
	{
		//Custom FB yearClass
		calculateYearClass();
		while(_yearCalPending)
		{
			yield return null;
		}
		
		extractDeviceOrCapabilitySettings();
		// Forces completion after a full scan even when some settings matched no entry, so
		// onDetectionComplete still runs and those settings keep their fallback values.
		if(!isComplete)
		{
			isComplete = true;
		}
	} 
	
	/// <summary>
	/// Stored values are used only when the "SettingsConfigVersion" string equals version exactly.
	/// Each key is read only if present, and applySetting ignores any setting whose bit is no
	/// longer outstanding.
	/// </summary>
	private void loadSavedSettings(string version)
	{
		bool matched = false;
		if(PlayerPrefs.HasKey("SettingsConfigVersion"))
		{
			string ver = PlayerPrefs.GetString("SettingsConfigVersion");
			matched = ver.Equals(version);
		}

		if(matched)
		{
			if(PlayerPrefs.HasKey(PerformanceSetting.PERFORMANCE_LEVEL.ToString()))
			{
				string perfLevel = PlayerPrefs.GetString(PerformanceSetting.PERFORMANCE_LEVEL.ToString());
				applySetting(PerformanceSetting.PERFORMANCE_LEVEL, perfLevel);
			}
			
			if(PlayerPrefs.HasKey(PerformanceSetting.TARGET_FRAMERATE.ToString()))
			{
				int fps = PlayerPrefs.GetInt(PerformanceSetting.TARGET_FRAMERATE.ToString());
				applySetting(PerformanceSetting.TARGET_FRAMERATE, fps);
			}
			
			if(PlayerPrefs.HasKey(PerformanceSetting.QUALITY_LEVEL.ToString()))
			{
				int qualityLvl = PlayerPrefs.GetInt(PerformanceSetting.QUALITY_LEVEL.ToString());
				applySetting(PerformanceSetting.QUALITY_LEVEL, qualityLvl);
			}
			
			if(PlayerPrefs.HasKey(PerformanceSetting.LOD_BIAS.ToString()))
			{
				float lodBias = PlayerPrefs.GetFloat(PerformanceSetting.LOD_BIAS.ToString());
				applySetting(PerformanceSetting.LOD_BIAS, lodBias);
			}
		}
	}
	
	private void extractDeviceOrCapabilitySettings()
	{
		int listSize;
		Dictionary<string, object> listItem;
		
		
		if(!isComplete)
		{
			listSize = _saveData.Count;
			int i = 0;
			listItem = null;
			
			// Entries are tried in list order and the scan stops once every setting has a value,
			// so for a setting that two matching entries both define, the earlier entry wins.
			while(i < listSize && _outstandingSettings != 0)
			{
				listItem = (Dictionary<string, object>)(_saveData[i]);
				resolveSettingsDeviceSpec(ref listItem);
				i++;
			}
		}
	}

	/// <summary>
	/// A filter matches if its "devices" list holds the board name, ignoring case, or if every
	/// condition present in its "specs" object holds; conditions that are absent are not checked.
	/// </summary>
	private void resolveSettingsDeviceSpec(ref Dictionary<string, object> data)
	{
		if(data.ContainsKey("filters") && data.ContainsKey("settings"))
		{
			List<object> filterList = (List<object>)(data["filters"]);
			int filterCount = filterList.Count;
			
			Dictionary<string, object> filter;
			for(int i = 0; i < filterCount; i++)
			{
				filter = (Dictionary<string, object>)(filterList[i]);
			
				// A device match applies the entry and returns at once; with no match, a "specs"
				// object in the same filter is still tested.
				if(filter.ContainsKey("devices"))
				{
					List<object> deviceList = (List<object>)(filter["devices"]);
					
					int listLength = deviceList.Count;
					for(int j = 0; j < listLength; j++)
					{
						if(fetchDeviceModel().Equals((string)(deviceList[j]), StringComparison.OrdinalIgnoreCase))
						{
							applySettingsConfig(ref data);
							
							return;
						}
					}
				}
				
				if(filter.ContainsKey("specs"))
				{
					Dictionary<string, object> specMap = (Dictionary<string, object>)(filter["specs"]);
					
					if(specMap.ContainsKey("PLATFORM"))
					{
						// A name missing from RuntimePlatform makes Enum.Parse throw; each failing
						// condition below moves on to the next filter.
						RuntimePlatform targetPlatform = (RuntimePlatform)System.Enum.Parse(typeof(RuntimePlatform),
												   (string)specMap["PLATFORM"]);
						if(targetPlatform != Application.platform)
						{
							continue;
						}
					}
					
					if(specMap.ContainsKey("PERFORMANCE_LEVEL"))
					{
						PerformanceLevel fallbackLevel = (PerformanceLevel)System.Enum.Parse(typeof(PerformanceLevel),
															 (string)specMap["PERFORMANCE_LEVEL"]);
						// Compares against the level chosen so far, by the fallback or an earlier
						// entry, so an entry can depend on an earlier one's level.
						if(fallbackLevel != performanceLevel)
						{
							continue;
						}
					}
					
					if(specMap.ContainsKey("SCREEN_RESOLUTION"))
					{
						// Minimum screen size written as "WxH" with a lowercase x: "1280x720"
						// passes only when width >= 1280 and height >= 720.
						string[] values = ((string)specMap["SCREEN_RESOLUTION"]).Split(new char[] {'x'});
						
						int dimensionVal = Convert.ToInt32(values[0]);
						if(Screen.width < dimensionVal)
						{
							continue;
						}
						
						dimensionVal = Convert.ToInt32(values[1]);
						if(Screen.height < dimensionVal)
						{
							continue;
						}
					}
					
					if(specMap.ContainsKey("GRAPHICS_MEMORY_SIZE"))
					{
						// Minimum video memory, compared with SystemInfo.graphicsMemorySize in
						// megabytes.
						int fallbackVRam = Convert.ToInt32(specMap["GRAPHICS_MEMORY_SIZE"]);
						if(fallbackVRam > SystemInfo.graphicsMemorySize)
						{
							continue;
						}
					}

					if(specMap.ContainsKey("PROCESSOR_COUNT"))
					{
						// Minimum core count: a value of 4 fails on a 2-core device.
						int fallbackVRam = Convert.ToInt32(specMap["PROCESSOR_COUNT"]);
						if(fallbackVRam > SystemInfo.processorCount)
						{
							Debug.Log("****Fallback to low settings");
							continue;
						}
					}
					
					if(specMap.ContainsKey("PROCESSOR_TYPE"))
					{
						// Exact, case-sensitive match against the reported CPU name.
						string cpuModel = (string)specMap["PROCESSOR_TYPE"];
						if(!cpuModel.Equals(SystemInfo.processorType))
						{
							continue;
						}
					}
					
					if(specMap.ContainsKey("GRAPHIC_DEVICE_NAME"))
					{
						string gpuModel = (string)specMap["GRAPHIC_DEVICE_NAME"];
						if(!gpuModel.Equals(SystemInfo.graphicsDeviceName))
						{
							continue;
						}
					}
					
					if(specMap.ContainsKey("ANDROID_YEAR_CLASS"))
					{
						// Minimum year class; an unknown year class of -1 fails any requirement of
						// 0 or more.
						int clsNumber = Convert.ToInt32(specMap["ANDROID_YEAR_CLASS"]);
						if(yearClass < clsNumber)
						{
							continue;
						}
					}
					
					if(specMap.ContainsKey("ANDROID_LOW_MEMORY"))
					{
						// The JSON value must be a boolean; the cast throws on a number or string.
						bool lowMemVal = (bool)specMap["ANDROID_LOW_MEMORY"];
						if(lowMemVal != isLowRamDevice())
						{
							continue;
						}
					}
					
					if(specMap.ContainsKey("ANDROID_API_LEVEL"))
					{
						// Minimum Android SDK level.
						int somnVal = Convert.ToInt32(specMap["ANDROID_API_LEVEL"]);
						if(somnVal > androidApiVersion())
						{
							continue;
						}
					}
					

					// Every condition present has passed. If settings remain open, later filters
					// of this entry are still tried, but they can only reapply this entry's
					// settings, whose bits are already cleared.
					applySettingsConfig(ref data);
					
					if(isComplete)
					{
						return;
					}
				}
			}
		}
	}
	
	
	
	private void calculateProfiledSettings()
	{
	}
	
	private void resolveSettingsProfile()
	{
		
	}
	
	/// <summary>
	/// Looks up each PerformanceSetting name in "settings": {"QUALITY_LEVEL": 2, "LOD_BIAS": 1.5}
	/// offers just those two, and unknown keys are ignored.
	/// </summary>
	private void applySettingsConfig(ref Dictionary<string, object> data)
	{
		if(data.ContainsKey("settings"))
		{
			Dictionary<string, object> settings = (Dictionary<string, object>)(data["settings"]);
			
			string[] names = Enum.GetNames(typeof(PerformanceSetting));
			
			Array values = Enum.GetValues(typeof(PerformanceSetting));
			for(int i = 0; i < names.Length; i++)
			{
				if(settings.ContainsKey(names[i]))
				{
					applySetting((PerformanceSetting)values.GetValue(i), settings[names[i]]);
				}
			}
		}
	}
	
	private void applySetting(PerformanceSetting setting, object val)
	{
		// Only a setting whose bit is still set is taken, so the first value offered after a reset
		// wins.
		if((_outstandingSettings & (int)setting) != 0)
		{
			_outstandingSettings &= ~(int)setting;
			
			isComplete = (_outstandingSettings == 0);
			
			switch(setting)
			{
			case PerformanceSetting.PERFORMANCE_LEVEL:
				// This value must be a string holding a PerformanceLevel name.
				performanceLevel = (PerformanceLevel)Enum.Parse(typeof(PerformanceLevel), (string)val);
				PlayerPrefs.SetString(setting.ToString(), performanceLevel.ToString());
				break;
				
			case PerformanceSetting.QUALITY_LEVEL:
				qualityLevel = Convert.ToInt32(val);
				PlayerPrefs.SetInt(setting.ToString(), qualityLevel);
				break;
				
			case PerformanceSetting.LOD_BIAS:
				lodBias = Convert.ToSingle(val);
				PlayerPrefs.SetFloat(setting.ToString(), lodBias);
				break;

				case PerformanceSetting.TARGET_FRAMERATE:
				targetFPS = Convert.ToInt32(val);
				PlayerPrefs.SetInt(setting.ToString(), targetFPS);
				break;
			}
			
			
			// All three engine values are pushed on every accepted call from the current
			// properties, so settings not yet set in this pass keep their earlier values.
			QualitySettings.SetQualityLevel(qualityLevel);
			QualitySettings.lodBias = lodBias;
			Application.targetFrameRate = targetFPS;
		}
	}

	public bool isComplete
	{
		get { return _isComplete; }
		private set
		{
			// Fires only on the change from false to true; the callback runs before _isComplete is
			// stored.
			if(value && !_isComplete)
			{
				onDetectionComplete();
			}
			
			_isComplete = value;
		}
	}
	
	private bool _isComplete = false;
	
	private void onDetectionComplete()
	{
		// Writes to disk the values stored by applySetting and any cached year class.
		PlayerPrefs.Save();
		_saveData = null;
		
		_config = null;
		
		// Destroy takes effect at the end of the frame, so childCount stays the same during the
		// loop and each child is reached.
		for(int i = 0; i < gameObject.transform.childCount; i++)
		{
			Transform t = gameObject.transform.GetChild(i);
			if(t != null)
			{
				GameObject.Destroy(t.gameObject);
			}
		}
		
		MoonBug.ApplicationData(1, "Performance Level: " + performanceLevel);
	}
	
	/// <summary>
	/// Returns the Android board name, the value matched against a filter's "devices" list.
	/// </summary>
	public string fetchDeviceModel()
	{
		string model = "";
		
		model = fetchBoardName();
		
		return model;
	}
	
	//Android specific
	public int androidApiVersion()
	{
		int api = 0;
		
		// Reads android.os.Build.VERSION.SDK_INT through JNI.
		AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION");
		api = version.GetStatic<int>("SDK_INT");

		return api;
	}
	
	//This returns a board name instead of Device Model which would be blank with some devices
	public string fetchBoardName()
	{
		AndroidJavaClass p_cls = new AndroidJavaClass("android.os.Build");
		string board_name = p_cls.GetStatic<string>("BOARD");
		
		return board_name;
	}
	
	public bool isLowRamDevice()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// Asks the ActivityManager of the current Unity activity whether the device is flagged as
		// low-RAM.
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject am = currentActivity.Call<AndroidJavaObject>("getSystemService", "activity");
		bool lowRamDevice = am.Call<bool>("isLowRamDevice");
		
		return lowRamDevice;
	}
	
	void calculateYearClass()
	{
		// -1 marks the year class as unknown. A cached value is used unless it is absent or -1;
		// otherwise Java is asked to calculate it, and _yearCalPending stays set until
		// yearClassCalculated runs.
		yearClass = -1;
		
		_yearCalPending = true;
		if(PlayerPrefs.HasKey(YEAR_CLASS_KEY))
		{
			yearClass = PlayerPrefs.GetInt(YEAR_CLASS_KEY, -1);
			Debug.Log ("YEARCLASS precached as " + yearClass);
		}
		
		if(yearClass == -1)
		{
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.facebook.device.yearclass.YearClass");
			unityPlayer.CallStatic("calculateYearClass");
		}
		else
		{
			_yearCalPending = false;
		}
	}
	
	public void yearClassCalculated(string calculatedYear)
	{
		int value = -1;
		
		// A string that does not parse becomes -1 and is cached as is, so the next
		// calculateYearClass asks Java again.
		if(!Int32.TryParse(calculatedYear, out value))
		{
			value = -1;
		}
		
		yearClass = value;
		
		PlayerPrefs.SetInt(YEAR_CLASS_KEY, value);
		
		Debug.Log ("YEARCLASS calculated as " + yearClass);
		_yearCalPending = false;
	}
}
