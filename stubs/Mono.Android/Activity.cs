namespace Android.App { public class Activity {} }
