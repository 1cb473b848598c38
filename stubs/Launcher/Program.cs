// Starts iNavCalc on the Android stand-in: hands the app to the device, which takes lines such as
// "tap plogBtn" from standard input and prints the screen after each. The device's data folder
// (shared preferences) is the first argument, else device-data in the current folder.
new Android.Device(typeof(iNavCalc.Droid.MainActivity).Assembly, args.Length > 0 ? args[0] : "device-data").Run(System.Console.In, System.Console.Out);
