/*
 * Defines appearance rewards: an abstract base that adds a color, a visibility flag and a list of
 * variant rewards to Reward, plus one subclass per body part. Each subclass fixes the
 * RewardCategory it passes to the base constructor. Some subclasses also link to a companion
 * reward through settable properties: eye to eyebrow and iris, hair to hair back, head to neck.
 * HasVariants, GetVariant and GetVariants all read the Variants list, and the two getters cast
 * each entry to the subtype the caller asks for.
 */
using System.Linq;
using System.Collections.Generic;


public abstract class AppearanceReward : Reward {
	public AppearanceReward (int id, RewardCategory category, string name, string description, bool isPurchasable, int price, string spriteName, RewardColor color, bool isVisible) : base(id, category, name, description, isPurchasable, price, spriteName) {
		this.Color = color;
		this.IsVisible = isVisible;
		// Created empty here, so HasVariants and the getters work on a new reward. A subclass can
		// still swap the list through the protected setter.
		this.Variants = new List<AppearanceReward>();
	}

	public RewardColor Color {
		get;
		protected set;
	}

	public bool IsVisible {
		get; 
		protected set;
	}

	/// <summary>
	/// Reads the live list, so the answer changes as entries are added to or removed from Variants.
	/// </summary>
	public bool HasVariants {
		get { return Variants.Count > 0; }
	}

	/// <summary>
	/// The list of reward asset's children that assets of this type can switch between. (e.g. eyebrow)
	/// </summary>
	public List<AppearanceReward> Variants {
		get;
		protected set;
	}

	/// <summary>
	/// Unlike the other properties, this one can be set from outside the class. Nothing in this
	/// class sets it, so it stays null until a caller assigns it.
	/// </summary>
	public AppearanceReward DisplayVariant {
		get; set;
	}

	/// <summary>
	/// An index outside 0..Count-1 throws ArgumentOutOfRangeException. An entry that is not a T
	/// throws InvalidCastException.
	/// </summary>
	public T GetVariant<T> (int index) where T : AppearanceReward{
		return (T) Variants[index];
	}

	/// <summary>
	/// Select is lazy, so each cast runs only when the sequence is enumerated. A mismatched entry
	/// throws at that point, not when this method is called, and entries added later appear in
	/// later enumerations.
	/// </summary>
	public IEnumerable<T> GetVariants<T> () where T : AppearanceReward{
		return Variants.Select(v => (T) v);
	}
}


public class BackgroundReward : AppearanceReward {
	public BackgroundReward (int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Background, name, description, isPurchasable, price, iconPath, color, isVisible) {}
}

public class EarReward : AppearanceReward {
	public EarReward (int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Ear, name, description, isPurchasable, price, iconPath, color, isVisible) {}
}

public class ExtraReward : AppearanceReward {
	/// <summary>
	/// Only extras carry IsAboveHair; it is set once here and its setter is protected.
	/// </summary>
	public ExtraReward(int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible, bool isAboveHair) : base(id, RewardCategory.Extras, name, description, isPurchasable, price, iconPath, color, isVisible) {
		this.IsAboveHair = isAboveHair;
	}

	public bool IsAboveHair { get; protected set; }
}

public class EyeReward : AppearanceReward {
	public EyeReward (int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Eye, name, description, isPurchasable, price, iconPath, color, isVisible) {}


	/// <summary>
	/// Eyebrow and Iris start null and are separate from Variants; this class never adds them to
	/// that list.
	/// </summary>
	public EyebrowReward Eyebrow {
		get; set;
	}

	public IrisReward Iris {
		get; set;
	}
}

	public class EyebrowReward : AppearanceReward {
		public EyebrowReward(int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Eyebrow, name, description, isPurchasable, price, iconPath, color, isVisible) {}
	}
	public class IrisReward : AppearanceReward {
		public IrisReward(int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Iris, name, description, isPurchasable, price, iconPath, color, isVisible) {}
	}

public class HairReward : AppearanceReward {
	public HairReward (int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Hair, name, description, isPurchasable, price, iconPath, color, isVisible) {}


	/// <summary>
	/// HairBack starts null and is assigned by the caller, not derived from Variants.
	/// </summary>
	public HairBackReward HairBack {
		get; set;
	}
}

	public class HairBackReward : AppearanceReward {
		public HairBackReward(int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.HairBack, name, description, isPurchasable, price, iconPath, color, isVisible) {}
	}

public class HeadReward : AppearanceReward {
	public HeadReward (int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Head, name, description, isPurchasable, price, iconPath, color, isVisible) {}


	/// <summary>
	/// Neck starts null and is filled in by whoever builds the head reward.
	/// </summary>
	public NeckReward Neck {
		get; set;
	}
}

	public class NeckReward : AppearanceReward {
		public NeckReward(int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Neck, name, description, isPurchasable, price, iconPath, color, isVisible) {}
	}

public class MouthReward : AppearanceReward {
	public MouthReward (int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Mouth, name, description, isPurchasable, price, iconPath, color, isVisible) {}
}

public class NoseReward : AppearanceReward {
	public NoseReward (int id, string name, string description, bool isPurchasable, int price, string iconPath, RewardColor color, bool isVisible) : base(id, RewardCategory.Nose, name, description, isPurchasable, price, iconPath, color, isVisible) {}
}
